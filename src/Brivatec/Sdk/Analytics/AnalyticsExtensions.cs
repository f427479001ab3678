using Brivatec.Sdk.Iap;
using System.Collections.Generic;

namespace Brivatec.Sdk.Analytics {
  public static class AnalyticsExtensions {
    static void SendEventWithType(this IAnalyticService service, string eventType, Dictionary<string, string> properties) {
      service.SendEvent(new AnalyticsEvent {
        EventType = eventType,
        Properties = properties,
      });
    }

    public static void SendPurchaseEvent(this IAnalyticService service, Purchase purchase) {
      // The purchase's records are popped, so the dictionary passed on becomes the event's
      // properties and is owned by the event.
      SendEventWithType(service, EventTypes.Iap, PurchaseAnalytics.GetPurchaseRecords(new AnalyzablePurchase(purchase)).PopRecords());
    }

    // For internal use only in system code when the context does not have access to the IAnalyticService.
    // Creates a payload for sending back to the client and med.
    public static byte[] GetClientAnalyticsPayload(string eventType, Dictionary<string, string> properties) {
      // Layout is 1, then event type, then properties. The copy is taken before the builder is
      // disposed at the end of the using block.
      using (var messageBuilder = BrivatecMessageBuilder.Package()) {
        return messageBuilder
          .Write(1)
          .Write(eventType)
          .Write(properties)
          .BuildCopy();
      }
    }
  }
}
