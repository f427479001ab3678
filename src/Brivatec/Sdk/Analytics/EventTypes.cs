/*
 * Names the event type used for in-app purchase analytics events.
 */
namespace Brivatec.Sdk.Analytics {
  public static class EventTypes {
    public static readonly string Iap = "iap";
  }
}
