using System.Linq;
using Pegasus.Location;
using Pegasus.Map;
using Pegasus.Model.Missions;
using Pegasus.UX.Popup;
using QuareTor.Sdk.UX.Popup;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Pegasus.Tests
{
    /// <summary>
    /// The mission jobs from the street up to the team selection that begins their combat, opened
    /// and given the chosen mission (TeamSelectionPopup3D, combat's part, takes it from there):
    /// solo clues (13), daily dungeons (16), timed missions (17); and case files (14) up to their
    /// action.
    /// </summary>
    [Collection("Engine")]
    public class MissionTests
    {
        private static T WaitFor<T>(GameHarness game, int frames = 200) where T : PopupBase
        {
            T found = null;
            Assert.True(game.RunUntil(() => { game.Popups.Get<T>(popup => found = popup); return found != null; }, frames), typeof(T).Name + " did not open");
            return found;
        }

        private static StreetHUD Hud(GameHarness game)
        {
            return WaitFor<StreetHUD>(game);
        }

        private static TeamSelectionPopup3D TeamFor<T>(GameHarness game, string field, T mission)
        {
            TeamSelectionPopup3D team = WaitFor<TeamSelectionPopup3D>(game);
            Assert.Same(mission, GameHarness.Field<T>(team, field));
            return team;
        }

        [Fact]
        public void SoloClueGiverLeadsToItsTeamSelection()
        {
            using (GameHarness game = new GameHarness().Start().EnterStreet())
            {
                CharacterNode giver = null;
                Assert.True(game.RunUntil(() => (giver = Object.FindObjectsOfType<CharacterNode>().FirstOrDefault(node => node.SoloClue != null)) != null, 200));
                giver.OnPointerDown();
                giver.OnMouseUp();
                WaitFor<LocationCharacterPopup>(game).OnButtonContinueClick();
                Assert.False(game.Popups.IsOpen<LocationCharacterPopup>());
                TeamFor(game, "_soloClueMission", giver.SoloClue);
            }
        }

        [Fact]
        public void CaseFileSendsTheShortOfIntelPlayerToTheMap()
        {
            using (GameHarness game = new GameHarness().Start().EnterStreet())
            {
                // The HUD selected the first case (SelectCaseCommand); its intel is still short, so the
                // case's action sends the player to the map's solo missions.
                CaseProgressionModel current = game.Model.CaseContainerDynamic.Ref.GetCurrentCase(game.GameManager.Pipeline.ContentManager);
                Assert.Equal(1, current.CaseId);
                MapTests.OpenMap(game);

                // Opened as StreetHUD.CaseProgressionClicked does, the popup's object as its prefab
                // holds it (animator and case file panel beside the popup).
                game.Popups.Open<CaseProgressionPopup>(PopupManager.OpenFlags.Additive, popup =>
                {
                    popup.gameObject.AddComponent<Animator>();
                    popup.gameObject.AddComponent<CaseFileSelectionPanel>();
                });
                CaseProgressionPopup cases = WaitFor<CaseProgressionPopup>(game);
                cases.OnActionButtonClicked();
                Assert.False(game.Popups.IsOpen<CaseProgressionPopup>());
                Assert.True(game.Popups.IsOpen<MapPopup>());
                Assert.Equal("Spinner_ToLocation", UnityEngine.SceneManagement.SceneManager.LastLoadedSceneName);
            }
        }

        [Fact]
        public void DailyDungeonFromTheMapLeadsToItsTeamSelection()
        {
            using (GameHarness game = new GameHarness().Start().EnterStreet())
            {
                // The daily training location on the map opens the dungeon list.
                MapTests.OpenMap(game);
                MapLocation training = Object.FindObjectsOfType<MapLocation>().Single(location => location.Id == "Location_DailyTraining");
                GameHarness.Field<Button>(training, "_button").onClick.Invoke();
                DailyDungeonListPopup list = WaitFor<DailyDungeonListPopup>(game);
                DailyDungeonItem item = null;
                Assert.True(game.RunUntil(() => (item = list.GetComponentsInChildren<DailyDungeonItem>(true).FirstOrDefault()) != null, 200));
                GameHarness.Field<Button>(item, "_selectButton").onClick.Invoke();
                DailyDungeonMission mission = GameHarness.Field<DailyDungeonMission>(item, "_dailyDungeonMission");
                list.OnStartClick();
                Assert.False(game.Popups.IsOpen<DailyDungeonListPopup>());
                TeamFor(game, "_dailyDungeonMission", mission);
            }
        }

        [Fact]
        public void TimedMissionStartsFromTheMapAndIsListedByTheHud()
        {
            using (GameHarness game = new GameHarness().Start().EnterStreet())
            {
                game.Popups.Open<MapInfoPopup>(PopupManager.OpenFlags.Additive, popup => GameHarness.WithAnalyticsButtons(popup));
                MapTests.OpenMap(game);
                AreaOfInterest area = null;
                Assert.True(game.RunUntil(() => (area = Object.FindObjectsOfType<AreaOfInterest>().FirstOrDefault()) != null, 500));
                GameHarness.Field<Button>(area, "_button").onClick.Invoke();
                MapInfoPopup info = WaitFor<MapInfoPopup>(game);
                TimedMissionProgress progress = GameHarness.Field<TimedMissionProgress>(info, "_timedMissionProgress");
                Assert.Contains(progress, game.Model.TimedMissionsDynamic.Ref.CurrentMissions);
                info.OnTimedMissionButtonClick();
                TeamFor(game, "_timedMissionProgress", progress);

                // The HUD's timed mission list shows the same missions.
                Hud(game).ButtonDClick();
                TimedMissionListPopup list = WaitFor<TimedMissionListPopup>(game);
                Assert.True(game.RunUntil(() => list.GetComponentsInChildren<TimedMissionItem>(true).Length == game.Model.TimedMissionsDynamic.Ref.CurrentMissions.Count, 200));
            }
        }
    }
}
