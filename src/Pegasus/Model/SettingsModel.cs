using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;

namespace Pegasus.Model
{
    /// <summary>
    /// The player's settings kept with the save: the chosen language and the sound toggles.
    /// </summary>
    public class SettingsModel : Brivatec.Sdk.Model, IAnalyzable
    {
        /// <summary>
        /// Language code used until the player picks one; it is one of the codes ConfigList
        /// lists in Languages.
        /// </summary>
        public const string DefaultLanguage = "en-US";

        public string CurrentLanguage;
        public bool Effects;
        public bool Music;

        public void Init()
        {
            CurrentLanguage = DefaultLanguage;
            Effects = true;
            Music = true;
        }

        public IEmitsRecords GetAnalyticsView()
        {
            return new SettingsModelAnalytics(this);
        }
    }
}
