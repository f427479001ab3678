using System;
using Brivatec.Sdk;

namespace Pegasus.Model
{
    /// <summary>
    /// Stores the language the player picked; it must be one of the ConfigList languages.
    /// </summary>
    public class SetLanguageCommand : ModelCommand
    {
        public ModelRef<SettingsModel> Settings;
        public string Language;

        public SetLanguageCommand()
        {
        }

        public SetLanguageCommand(SettingsModel settings, string language)
        {
            Settings = new ModelRef<SettingsModel>(settings);
            Language = language;
        }

        public override void Execute(ModelCommandContext context)
        {
            string[] languages = context.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0].GetLanguages();
            if (Array.IndexOf(languages, Language) < 0)
            {
                throw new Exception("Unknown language: " + Language);
            }

            Settings.Ref.CurrentLanguage = Language;
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[] {Settings};
        }
    }
}
