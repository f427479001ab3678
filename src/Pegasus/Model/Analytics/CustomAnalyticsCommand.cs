/*
 * A model command that writes one caller-chosen key and string value as an analytics field. It
 * refers to no models, so GetModelRefs returns an empty array. The nested Keys class holds key
 * strings for popup-content fields.
 */
using Brivatec.Sdk;

namespace Pegasus.Model.Analytics
{
    public class CustomAnalyticsCommand : ModelCommand
    {
        public string Key;
        public string StringValue;

        /// <summary>
        /// Leaves Key and StringValue null until they are set through the public fields.
        /// </summary>
        public CustomAnalyticsCommand()
        {
        }

        public CustomAnalyticsCommand(string key, string stringValue)
        {
            Key = key;
            StringValue = stringValue;
        }

        public override void Execute(ModelCommandContext context)
        {
            context.AnalyticsManager.Analytics.RecordField(Key, StringValue);
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[] { };
        }

        /// <summary>
        /// Holds static readonly key strings that callers can pass as Key. Each one maps a short
        /// member name to a full key with a PopupContents_ prefix.
        /// </summary>
        public class Keys
        {
            public static readonly string Social_SuggestedGuilds = "PopupContents_Social_SuggestedGuilds";
            public static readonly string Social_GuildInvitations = "PopupContents_Social_GuildInvitations";
            public static readonly string Social_PendingRequests = "PopupContents_Social_PendingRequests";
            public static readonly string Social_SearchGuildResults = "PopupContents_Social_SearchGuildResults";
            public static readonly string Gacha_AvailableGachas = "PopupContents_Gacha_AvailableGachas";
        }
    }
}
