using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Brivatec.Sdk;

namespace QuareTor.Sdk.UX.Globalization
{
    /// <summary>
    /// Looks up the texts of the current language by text id. A text's placeholders are filled
    /// from the arguments: "{0}", "{1}" by index, any other "{name}" by the next argument in order.
    /// An unknown id gives the id itself.
    /// </summary>
    public abstract class LocalizationProviderBase
    {
        private static readonly Regex s_placeholder = new Regex(@"\{([^{}]*)\}");

        private Dictionary<string, string> _texts = new Dictionary<string, string>();

        /// <summary>
        /// Raised with the language code once that language's texts are in use.
        /// </summary>
        public event Action<string> OnLanguageChanged = language => { };

        /// <summary>
        /// True once the texts of a language are loaded.
        /// </summary>
        public bool Ready { get; protected set; }

        /// <summary>
        /// True once the texts the app needs while loading are available.
        /// </summary>
        public bool AppPackageLoaded { get; protected set; }

        public string Language { get; protected set; }

        public abstract void Initialize(CommandPipeline pipeline, string language);

        public string GetUnformattedText(string textId)
        {
            string text;
            return _texts.TryGetValue(textId, out text) ? text : textId;
        }

        public string GetText(string textId, params object[] arguments)
        {
            var text = GetUnformattedText(textId);
            if (arguments == null || arguments.Length == 0)
            {
                return text;
            }

            var next = 0;
            return s_placeholder.Replace(text, match =>
            {
                int index;
                if (!int.TryParse(match.Groups[1].Value, out index))
                {
                    index = next++;
                }

                return index < arguments.Length && arguments[index] != null ? arguments[index].ToString() : match.Value;
            });
        }

        /// <summary>
        /// Makes the texts current and raises OnLanguageChanged.
        /// </summary>
        protected void SetTexts(string language, Dictionary<string, string> texts)
        {
            _texts = texts;
            Language = language;
            Ready = true;
            AppPackageLoaded = true;

            OnLanguageChanged(language);
        }
    }
}
