using System.Linq;
using Pegasus.UX;
using Pegasus.UX.Popup;
using QuareTor.Sdk.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// Settings (J26): the HUD's settings button, then the language, music and terms handlers,
    /// offline.
    /// </summary>
    [Collection("Engine")]
    public class SettingsTests
    {
        [Fact]
        public void SettingsChangeLanguageAndMusicAndShowTheTerms()
        {
            using (GameHarness game = new GameHarness().Start())
            {
                GameObject hudObject = new GameObject("StreetHUD");
                hudObject.SetActive(false);
                hudObject.AddComponent<StreetHUD>().ButtonSettingsClick();

                SettingsPopup settings = null;
                game.Popups.Get<SettingsPopup>(popup => settings = popup);
                Assert.NotNull(settings);

                // The only language in the shipped ConfigList is en-US, the dropdown's first option.
                settings.GetComponentInChildren<TMP_Dropdown>(true).value = 0;
                settings.ChangeLanguage();
                Assert.Equal("en-US", game.Model.Settings.CurrentLanguage);

                settings.GetComponentsInChildren<Toggle>(true).Single(toggle => toggle.name == "_musicToggle").isOn = false;
                settings.ToggleMusicClick();
                Assert.Equal(0, PlayerPrefs.GetInt(NGPlayerPrefs.S_MusicKey, 1));

                settings.ButtonTermsClick();
                FullScreenTextReaderPopup terms = null;
                game.Popups.Get<FullScreenTextReaderPopup>(popup => terms = popup);
                Assert.NotNull(terms);
                Assert.True(game.Popups.IsOpen<SettingsPopup>());
                Assert.Contains(terms.GetComponentsInChildren<TextMeshProUGUI>(true), text => text.name == "_title" && text.text == Localization.Instance.GetText("LOC_TERMS_SERVICE_TITLE"));
            }
        }
    }
}
