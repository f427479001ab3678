using System.Collections.Generic;

namespace Brivatec.Sdk
{
    /// <summary>
    /// One analytics event: its fields, and for model events the records of the changed models
    /// grouped by model type name.
    /// </summary>
    public sealed class AnalyticsEvent
    {
        public string EventType;
        public Dictionary<string, string> Properties;
        public Dictionary<string, List<Dictionary<string, string>>> Treemap;
    }
}
