using System.Collections.Generic;
using Brivatec.Sdk;
using QuareTor.Sdk.Logging;

namespace QuareTor.Sdk.UX.Globalization
{
    /// <summary>
    /// Loads each language's texts as "BinaryLocalizationData" content from the path
    /// "Localization/&lt;language code&gt;", e.g. "Localization/en-US".
    /// </summary>
    public class ContentLocalizationProvider : LocalizationProviderBase
    {
        private const string CONTENT_TYPE = "BinaryLocalizationData";
        private const string CONTENT_PATH = "Localization/";

        private readonly ILog _log = LogManager.GetLogger<ContentLocalizationProvider>();
        private CommandPipeline _pipeline;

        /// <summary>
        /// Only remembers the pipeline and the language; nothing is loaded until ChangeLanguage.
        /// </summary>
        public override void Initialize(CommandPipeline pipeline, string language)
        {
            _pipeline = pipeline;
            Language = language;
        }

        /// <summary>
        /// Loads the language's texts through the pipeline; OnLanguageChanged follows once they
        /// arrive.
        /// </summary>
        public void ChangeLanguage(string language)
        {
            _log.Debug(() => "ChangeLanguage " + language);

            _pipeline.LoadContent(CONTENT_TYPE, CONTENT_PATH + language, false, content =>
            {
                SetTexts(language, (Dictionary<string, string>)content);
            });
        }
    }
}
