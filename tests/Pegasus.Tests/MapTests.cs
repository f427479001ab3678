using System;
using System.Linq;
using Pegasus.Map;
using Pegasus.Model.Missions;
using Pegasus.UX.Popup;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Pegasus.Tests
{
    /// <summary>
    /// Map and travel: the HUD's map button opens MapPopup, which places the locations;
    /// choosing one opens its MapInfoPopup, whose travel button moves the player there
    /// (SetLocationCommand) and loads its scene with a new HUD; from there the map leads back.
    /// </summary>
    [Collection("Engine")]
    public class MapTests
    {
        /// <summary>Opens the map as StreetHUD.ButtonGClick does, the popup as its prefab holds it.</summary>
        internal static MapPopup OpenMap(GameHarness game)
        {
            MapPopup map = null;
            game.Popups.Open<MapPopup>(QuareTor.Sdk.UX.Popup.PopupManager.OpenFlags.Additive, popup =>
            {
                popup.gameObject.AddComponent<MapCamera>();
                MapLocation marker = GameHarness.WithAnalyticsButtons(GameHarness.Field<GameObject>(popup, "_mapLocationPrefab").AddComponent<MapLocation>());
                // The required-level text sits in its own label, which Init hides.
                GameObject label = new GameObject("UnlockedAtLabel");
                label.transform.SetParent(marker.transform, false);
                GameHarness.Field<TextMeshProUGUI>(marker, "_unlockedAt").transform.SetParent(label.transform, false);
                GameHarness.WithAnalyticsButtons(GameHarness.Field<GameObject>(popup, "_areaOfInterestPrefab").AddComponent<AreaOfInterest>());
                game.GameManager.SetChatTicker(popup.ChatTickerPosition);
                map = popup;
            });
            game.Popups.Close<StreetHUD>();
            // The map reopens the HUD over itself once its models are in.
            Assert.True(game.RunUntil(() => game.Popups.IsOpen<StreetHUD>(), 500));
            return map;
        }

        /// <summary>Chooses a location's marker on the open map and travels there with its MapInfoPopup's button.</summary>
        internal static void TravelTo(GameHarness game, string locationId)
        {
            MapLocation marker = Object.FindObjectsOfType<MapLocation>().Single(location => location.Id == locationId);
            GameHarness.Field<Button>(marker, "_button").onClick.Invoke();
            GameHarness.Field<Button>(game.WaitFor<MapInfoPopup>(), "_travelButton").onClick.Invoke();
        }

        [Fact]
        public void MapTravelsToTheChosenLocationAndBack()
        {
            using (GameHarness game = new GameHarness().Start().EnterStreet())
            {
                game.Popups.Open<MapInfoPopup>(QuareTor.Sdk.UX.Popup.PopupManager.OpenFlags.Additive, popup => GameHarness.WithAnalyticsButtons(popup));
                OpenMap(game);

                TravelTo(game, "Location_Docks");

                Assert.Equal("Location_Docks", game.Model.LocationModelDynamic.Ref.CurrentLocationId);
                Assert.False(game.Popups.IsOpen<MapPopup>());
                Assert.True(game.RunUntil(() => SceneManager.LastLoadedSceneName == "Street_Docks" && game.Popups.IsOpen<StreetHUD>(), 2000));

                // The first street is on the map too: the player travels back.
                game.Popups.Open<MapInfoPopup>(QuareTor.Sdk.UX.Popup.PopupManager.OpenFlags.Additive, popup => GameHarness.WithAnalyticsButtons(popup));
                OpenMap(game);
                TravelTo(game, "Location_Downtown");
                Assert.Equal("Location_Downtown", game.Model.LocationModelDynamic.Ref.CurrentLocationId);
                Assert.True(game.RunUntil(() => SceneManager.LastLoadedSceneName == "Street_Downtown" && game.Popups.IsOpen<StreetHUD>(), 2000));
            }
        }

        [Fact]
        public void ATimedMissionMarkerShowsOnlyExpiredOnceItsMissionExpires()
        {
            using (GameHarness game = new GameHarness().Start().EnterStreet())
            {
                OpenMap(game);
                AreaOfInterest area = null;
                Assert.True(game.RunUntil(() => (area = Object.FindObjectsOfType<AreaOfInterest>().FirstOrDefault()) != null, 500));
                TimedMissionProgress mission = GameHarness.Field<TimedMissionProgress>(area, "_timedMissionProgress");
                Assert.True(game.RunUntil(() => GameHarness.Field<GameObject>(area, "_availableRoot").activeSelf, 10));

                game.AdvanceClock(TimeSpan.FromMilliseconds(mission.ExpirationTime - game.GameManager.Pipeline.Time + 1000));
                Assert.True(game.RunUntil(() => GameHarness.Field<GameObject>(area, "_expiredRoot").activeSelf, 10));
                Assert.False(GameHarness.Field<GameObject>(area, "_availableRoot").activeSelf);
            }
        }
    }
}
