using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Pegasus.UX;
using Pegasus.UX.Popup;
using TMPro;
using UnityEngine;
using Xunit;
using SdkLocalization = QuareTor.Sdk.UX.Globalization.Localization;

namespace Pegasus.Tests
{
    /// <summary>
    /// Localization: the settings popup's language choice runs SetLanguageCommand and
    /// GameManager.UpdateLanguage; ContentLocalizationProvider loads "Localization/de-DE" and the open
    /// popups and labels show the new language. The game ships en-US only, so the test plays on a copy
    /// of StreamingAssets with tests/Data/Localization/de-DE added and listed in ConfigList.
    /// </summary>
    [Collection("Engine")]
    public class LocalizationTests
    {
        [Fact]
        public void ChangingTheLanguageInSettingsShowsItsTextsOnTheOpenPopupAndAtTheNextStart()
        {
            string shipped = Application.streamingAssetsPath;
            string assets = CopyStreamingAssetsWithGerman(shipped);
            Application.streamingAssetsPath = assets;
            try
            {
                using (GameHarness game = new GameHarness().Start())
                {
                    SettingsPopup settings = null;
                    game.Popups.Open<SettingsPopup>(popup => settings = popup);
                    TMP_Dropdown dropdown = settings.GetComponentsInChildren<TMP_Dropdown>(true).Single();
                    Assert.Equal(new[] { "English", "LOC_UI_LANGUAGE_DE-DE" }, Options(dropdown));

                    GameObject label = new GameObject("Label");
                    label.SetActive(false);
                    label.transform.SetParent(settings.transform);
                    label.AddComponent<TextMeshProUGUI>();
                    LocalizeString localizeString = label.AddComponent<LocalizeString>();
                    typeof(LocalizeString).GetField("_localizationKey", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(localizeString, "LOC_UI_LANGUAGE_EN-US");
                    label.SetActive(true);
                    Assert.Equal("English", label.GetComponent<TextMeshProUGUI>().text);

                    dropdown.value = 1;
                    settings.ChangeLanguage();
                    Assert.True(game.RunUntil(() => SdkLocalization.Instance.Language == "de-DE", 500));

                    Assert.Equal("de-DE", game.Model.Settings.CurrentLanguage);
                    Assert.Equal(new[] { "Englisch", "Deutsch" }, Options(dropdown));
                    Assert.Equal(1, dropdown.value);
                    Assert.Equal("Englisch", label.GetComponent<TextMeshProUGUI>().text);
                    game.Quit();

                    new GameHarness(game.Folder).Start();
                    Assert.Equal("de-DE", SdkLocalization.Instance.Language);
                    Assert.Equal("Deutsch", Localization.Instance.GetLanguageName("de-DE"));
                }
            }
            finally
            {
                Application.streamingAssetsPath = shipped;
                Directory.Delete(assets, true);
            }
        }

        private static string[] Options(TMP_Dropdown dropdown)
        {
            var options = (List<TMP_Dropdown.OptionData>)typeof(TMP_Dropdown).GetField("_options", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dropdown);
            return options.Select(option => option.text).ToArray();
        }

        private static string CopyStreamingAssetsWithGerman(string shipped)
        {
            string copy = Path.Combine(Path.GetTempPath(), "pegasus-assets-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(copy, Path.GetRelativePath(shipped, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            File.Copy(Path.Combine(DataFolder(), "Localization", "de-DE"), Path.Combine(copy, "Localization", "de-DE"));
            string configList = Path.Combine(copy, "BinaryGed", "ConfigList");
            File.WriteAllText(configList, File.ReadAllText(configList).Replace("\"Languages\":\"en-US\"", "\"Languages\":\"en-US,de-DE\""));
            return copy;
        }

        private static string DataFolder([CallerFilePath] string source = "")
        {
            return Path.Combine(Path.GetDirectoryName(source), "Data");
        }
    }
}
