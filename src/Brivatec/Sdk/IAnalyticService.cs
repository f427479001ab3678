/*
 * Analytics sender accepting either an event type with string properties, which returns a Guid, or
 * a prebuilt event object.
 */
using System;
using System.Collections.Generic;

namespace Brivatec.Sdk
{
    public interface IAnalyticService
    {
        Guid SendEvent(string eventType, Dictionary<string, string> properties);

        void SendEvent(AnalyticsEvent analyticsEvent);
    }
}
