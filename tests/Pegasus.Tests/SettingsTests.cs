using Pegasus.UX;
using Pegasus.UX.Popup;
using TMPro;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// Settings: the HUD's settings button, then the terms handler, offline (the language
    /// choice is the localization's test, the music toggle the audio's).
    /// </summary>
    [Collection("Engine")]
    public class SettingsTests
    {
        [Fact]
        public void SettingsOpenedFromTheHudShowTheTerms()
        {
            using (GameHarness game = new GameHarness().Start())
            {
                GameHarness.InactiveHud().ButtonSettingsClick();
                SettingsPopup settings = game.WaitFor<SettingsPopup>();

                settings.ButtonTermsClick();
                FullScreenTextReaderPopup terms = game.WaitFor<FullScreenTextReaderPopup>();
                Assert.True(game.Popups.IsOpen<SettingsPopup>());
                Assert.Contains(terms.GetComponentsInChildren<TextMeshProUGUI>(true), text => text.name == "_title" && text.text == Localization.Instance.GetText("LOC_TERMS_SERVICE_TITLE"));
            }
        }
    }
}
