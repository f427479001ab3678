using System;
using System.Linq;
using Pegasus.Location;
using Pegasus.Model;
using Pegasus.UX.Popup;
using TMPro;
using UnityEngine.SceneManagement;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// The street hub: the location scene's LocationController fills its spots with solo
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

        [Fact]
        public void TheStreetIsRestoredAfterTheMapRefreshedItsExpiredSoloClues()
        {
            using (GameHarness game = new GameHarness().Start().EnterStreet())
            {
                // The street's set expires while the player is in it; the map refreshes the sets,
                // leaving out the player's location. Back in the street (as a mission's end returns
                // there), its saved givers are restored with the street's new set.
                game.AdvanceClock(TimeSpan.FromMinutes(61));
                MapTests.OpenMap(game).OnCloseButtonClicked();
                game.GameManager.ReturnToStreet();
                Assert.True(game.RunUntil(() => SceneManager.LastLoadedSceneName == "DummyLoadingScene", 200));
                Assert.True(game.RunUntil(() => SceneManager.LastLoadedSceneName == "Street_Downtown" && game.Popups.IsOpen<StreetHUD>(), 2000));
                CharacterNode giver = game.TapSoloClueGiver();
                Assert.Same(game.Model.SoloClueModelDynamic.Ref.GetMissionSetByLocationId("Location_Downtown", game.GameManager.Pipeline.Time, game.Model.Cashier).NextMission, giver.SoloClue);
            }
        }
    }
}
