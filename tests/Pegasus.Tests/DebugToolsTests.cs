using System.Linq;
using Pegasus.UX;
using Pegasus.UX.Popup;
using TMPro;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// Debug tools (job 33): the game-data validation popup (opened by nothing in the game, so the
    /// test opens it) lists the rows of a sheet when its button is pressed.
    /// </summary>
    [Collection("Engine")]
    public class DebugToolsTests
    {
        [Fact]
        public void GedValidationShowsTheRowsOfThePressedSheet()
        {
            using (GameHarness game = new GameHarness().Start())
            {
                DebugGedValidationPopup validation = null;
                game.Popups.Open<DebugGedValidationPopup>(QuareTor.Sdk.UX.Popup.PopupManager.OpenFlags.Additive, popup => validation = popup);

                ButtonAnalytics charactersButton = validation.GetComponentsInChildren<ButtonAnalytics>(true)
                    .Single(button => button.GetComponentInChildren<TextMeshProUGUI>(true).text == "CharactersList");
                charactersButton.onClick.Invoke();

                TextMeshProUGUI body = validation.GetComponentsInChildren<TextMeshProUGUI>(true).Single(text => text.name == "_body");
                Assert.Contains("[0001_Character_Alpha]", body.text);
            }
        }
    }
}
