using System.Linq;
using Pegasus.Location;
using Pegasus.Model;
using Pegasus.UX.Popup;
using TMPro;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// The street hub (job 8): the location scene's LocationController fills its spots with solo
    /// clue givers and stores them (SetLocationCommand), the StreetHUD shows the player, and a tap
    /// on a giver opens its LocationCharacterPopup in place of the HUD.
    /// </summary>
    [Collection("Engine")]
    public class StreetTests
    {
        [Fact]
        public void StreetFillsTheLocationShowsTheHudAndOpensATappedCharacter()
        {
            using (GameHarness game = new GameHarness().Start().EnterStreet())
            {
                StreetHUD hud = game.WaitFor<StreetHUD>();
                Assert.Equal("Tester", hud.GetComponentsInChildren<TextMeshProUGUI>(true).Single(text => text.name == "_playerName").text);

                CharacterNode giver = game.TapSoloClueGiver();
                Assert.False(game.Popups.IsOpen<StreetHUD>());
                Assert.True(giver.Occupied);
                Assert.False(game.Popups.IsOpen<LoadingScreen>());

                LocationModel location = game.Model.LocationModelDynamic.Ref;
                Assert.Equal("Location_Downtown", location.CurrentLocationId);
                Assert.Equal(LocationModel.LocationRole.SoloMission, location.Characters.Values.Single().Role);
                Assert.Equal(giver.SoloClue.RefId, location.Characters.Values.Single().MissionRefId);
            }
        }
    }
}
