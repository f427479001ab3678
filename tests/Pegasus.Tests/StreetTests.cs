using System.Linq;
using Pegasus.Location;
using Pegasus.Model;
using Pegasus.UX.Popup;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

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
                CharacterNode giver = null;
                Assert.True(game.RunUntil(() => (giver = Object.FindObjectsOfType<CharacterNode>().FirstOrDefault(node => node.SoloClue != null)) != null, 200));
                Assert.True(giver.Occupied);
                Assert.False(game.Popups.IsOpen<LoadingScreen>());

                LocationModel location = game.Model.LocationModelDynamic.Ref;
                Assert.Equal("Location_Downtown", location.CurrentLocationId);
                Assert.Equal(LocationModel.LocationRole.SoloMission, location.Characters.Values.Single().Role);
                Assert.Equal(giver.SoloClue.RefId, location.Characters.Values.Single().MissionRefId);

                StreetHUD hud = null;
                game.Popups.Get<StreetHUD>(popup => hud = popup);
                Assert.Equal("Tester", hud.GetComponentsInChildren<TextMeshProUGUI>(true).Single(text => text.name == "_playerName").text);

                giver.OnPointerDown();
                giver.OnMouseUp();
                Assert.True(game.RunUntil(() => game.Popups.IsOpen<LocationCharacterPopup>(), 200));
                Assert.False(game.Popups.IsOpen<StreetHUD>());
            }
        }
    }
}
