/*
 * Maps language codes to display names and Unity SystemLanguage values from one fixed table, and
 * holds the shared localization provider. Every lookup scans the table in declaration order.
 * GetLanguage matches a code exactly, NormalizeLanguageCode matches a case-insensitive prefix of a
 * primary or alternative code, and DefaultLanguage takes the first entry for the device's system
 * language, so table order settles every tie.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuareTor.Sdk.UX.Globalization
{
    public class Localization
    {
        private static LocalizationProviderBase s_instance = null;

        /// <summary>
        /// Created lazily: the first get while the field is null builds a
        /// ContentLocalizationProvider. Assigning another provider replaces it, and assigning null
        /// makes the next get build a fresh default.
        /// </summary>
        public static LocalizationProviderBase Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new ContentLocalizationProvider();

                return s_instance;
            }

            set
            {
                s_instance = value;
            }
        }

        public class LanguageInfo
        {
            public string Code;
            public string DisplayName;
            public SystemLanguage SystemLanguage;
            public List<string> AlternativeCodes;

            public LanguageInfo(string code, string displayName, SystemLanguage systemLanguage)
            {
                this.Code = code;
                this.DisplayName = displayName;
                this.SystemLanguage = systemLanguage;
                this.AlternativeCodes = new List<string>();
            }

            /// <summary>
            /// Returns the same instance so alternatives can be chained inside the table
            /// initializer.
            /// </summary>
            public LanguageInfo AddAlternative(string code)
            {
                this.AlternativeCodes.Add(code);
                return this;
            }
        }

        /// <summary>
        /// Order matters: es-ES comes before es-XL, so the Spanish system language and the prefix
        /// "es" both resolve to es-ES, and en-US at index 0 is the fallback default.
        /// </summary>
        private static LanguageInfo[] s_languages = new LanguageInfo[] {
                new LanguageInfo("en-US", "English",	            SystemLanguage.English),
                new LanguageInfo("zh-CN", "简体中文",	            SystemLanguage.ChineseSimplified),
                new LanguageInfo("zh-TW", "中国传统的",	            SystemLanguage.ChineseTraditional),
                new LanguageInfo("de-DE", "Deutsch",	            SystemLanguage.German),
                new LanguageInfo("es-ES", "Español",	            SystemLanguage.Spanish),
                new LanguageInfo("es-XL", "Español Latinoamérica",	SystemLanguage.Spanish)
                    .AddAlternative("es-419"),
                new LanguageInfo("fr-FR", "Français",	            SystemLanguage.French),
                new LanguageInfo("it-IT", "Italiano",	            SystemLanguage.Italian),
                new LanguageInfo("ja-JP", "日本語",	                SystemLanguage.Japanese),
                new LanguageInfo("pt-BR", "Português",	            SystemLanguage.Portuguese),
                new LanguageInfo("ru-RU", "Русский",	            SystemLanguage.Russian),
                new LanguageInfo("ko-KR", "한국어",	                SystemLanguage.Korean),
        };

        /// <summary>
        /// Exact, case-sensitive match on Code only; alternative codes are not searched, and an
        /// unknown code yields null.
        /// </summary>
        public static LanguageInfo GetLanguage(string languageCode)
        {
            return s_languages.FirstOrDefault(x => x.Code == languageCode);
        }

        /// <summary>
        /// The code must be an exact primary code from the table, since a null from GetLanguage is
        /// dereferenced here and throws NullReferenceException.
        /// </summary>
        public static string GetLanguageDisplayName(string languageCode)
        {
            return GetLanguage(languageCode).DisplayName;
        }

        /// <summary>
        /// Returns the first entry whose primary or any alternative code starts with the input,
        /// ignoring case. For example, "zh" gives "zh-CN" because it precedes zh-TW, "ES-419" gives
        /// "es-XL" through its alternative, and an unmatched input gives null.
        /// </summary>
        public static string NormalizeLanguageCode(string inputCode)
        {
            foreach (var item in s_languages)
            {
                if (item.Code.StartsWith(inputCode, StringComparison.InvariantCultureIgnoreCase)
                    || item.AlternativeCodes.Any(x => x.StartsWith(inputCode, StringComparison.InvariantCultureIgnoreCase)))
                {
                    return item.Code;
                }
            }

            return null;
        }

        public static string DefaultLanguage
        {
            get
            {
                var systemLanguage = Application.systemLanguage;

                foreach (var item in s_languages)
                {
                    if (item.SystemLanguage == systemLanguage)
                    {
                        return item.Code;
                    }
                }

                // No entry matches the system language, so the first entry (en-US) is used.
                return s_languages[0].Code;
            }
        }
    }
}
