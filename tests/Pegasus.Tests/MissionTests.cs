using System;
using System.Linq;
using Pegasus.Map;
using Pegasus.Model;
using Pegasus.Model.Character;
using Pegasus.Model.Combat;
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
    /// daily dungeons (16), timed missions (17); the solo clues' challenge streak (13) after a
    /// defeat; and case files (14) up to their action.
    /// </summary>
    [Collection("Engine")]
    public class MissionTests
    {
        private static TeamSelectionPopup3D TeamFor<T>(GameHarness game, string field, T mission)
        {
            TeamSelectionPopup3D team = game.WaitFor<TeamSelectionPopup3D>();
            Assert.Same(mission, GameHarness.Field<T>(team, field));
            return team;
        }

        [Fact]
        public void AStreakBrokenByADefeatIsContinuedForDiamondsOrCancelledForANewMission()
        {
            using (GameHarness game = new GameHarness().Start().EnterStreet())
            {
                PegasusModel model = game.Model;
                SoloClueMissionSet set = model.SoloClueModelDynamic.Ref.GetMissionSetByLocationId(model.LocationModelDynamic.Ref.CurrentLocationId, game.GameManager.Pipeline.Time, model.Cashier);
                int diamonds = model.Cashier.GetCurrencyAmount(CurrencyType.Diamonds);

                // After a defeat the HUD's streak button opens the chain popup; continuing pays
                // ConfigList's price and counts the lost mission as solved.
                LoseSoloClue(game, set);
                game.WaitFor<StreetHUD>().ButtonBClick();
                game.WaitFor<MissionChainPopup>().OnContinueStreakClicked();
                Assert.True(set.LastMissionResultSolved);
                Assert.Equal(diamonds - 10, model.Cashier.GetCurrencyAmount(CurrencyType.Diamonds));
                Assert.False(game.Popups.IsOpen<MissionChainPopup>());

                // After another defeat, closing the popup gives the streak up: a new mission
                // replaces the lost one, for nothing.
                SoloClueMission lost = set.NextMission;
                LoseSoloClue(game, set);
                game.WaitFor<StreetHUD>().ButtonBClick();
                game.WaitFor<MissionChainPopup>().OnCloseClicked();
                Assert.True(set.LastMissionResultSolved);
                Assert.Equal(0, set.WinStreak);
                Assert.NotSame(lost, set.NextMission);
                Assert.Equal(diamonds - 10, model.Cashier.GetCurrencyAmount(CurrencyType.Diamonds));
            }
        }

        /// <summary>
        /// A solo clue combat on the set's next mission, begun and forfeited by the commands team
        /// selection and the combat's settings send, then ended as the mission end popup does.
        /// </summary>
        private static void LoseSoloClue(GameHarness game, SoloClueMissionSet set)
        {
            PegasusModel model = game.Model;
            CharacterInventoryModel inventory = model.CharacterInventoryDynamic.Ref;
            game.GameManager.Pipeline.ExecuteCommand(new BeginCombatCommand(model, inventory.Inventory.Select(c => c.RefId).ToList(), set.NextMission,
                inventory, model.SoloClueModelDynamic.Ref, model.Cashier, "Battle", null, 0, 0));
            game.GameManager.Pipeline.ExecuteCommand(new ForfeitCombatCommand(model));
            game.GameManager.Pipeline.ExecuteCommand(new EndCombatCommand(model));
            Assert.False(set.LastMissionResultSolved);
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
                CaseProgressionPopup cases = game.WaitFor<CaseProgressionPopup>();
                cases.OnActionButtonClicked();
                Assert.False(game.Popups.IsOpen<CaseProgressionPopup>());
                Assert.True(game.Popups.IsOpen<MapPopup>());
                Assert.Equal("Spinner_ToLocation", UnityEngine.SceneManagement.SceneManager.LastLoadedSceneName);
            }
        }

        [Fact]
        public void ACaseTakesBackAVisitedRouteAndStartsItsNextDifficultyFromAnotherRoute()
        {
            ModelSession s = ModelSession.NewPlayer();
            CaseContainerModel cases = s.Model.CaseContainerDynamic.Ref;
            s.Run(new SelectCaseCommand(1, cases, s.Model.Cashier));
            CaseProgressionModel current = cases.GetCurrentCase(s.Content);

            // A narrative choice switches to route 2, a later one back to route 1, then to 2 again.
            s.Run(new SelectCaseRouteCommand(cases, 2));
            s.Run(new SelectCaseRouteCommand(cases, 1));
            Assert.Equal((1, 1), (current.Route, current.CurrentMissionId));
            s.Run(new SelectCaseRouteCommand(cases, 2));

            // The case closed on route 2, selecting it again restarts it on route 1 one difficulty up.
            current.CaseClosed = true;
            s.Run(new SelectCaseCommand(1, cases, s.Model.Cashier));
            Assert.Equal((1, 1, false), (current.Difficulty, current.Route, current.CaseClosed));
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
                DailyDungeonMission first = StartDailyDungeon(game);

                // The next day the street's button lists that day's dungeon.
                game.WaitFor<TeamSelectionPopup3D>().Close();
                game.AdvanceClock(TimeSpan.FromDays(1));
                game.WaitFor<StreetHUD>().ButtonFClick();
                Assert.NotEqual(first.Data.WeekDay, StartDailyDungeon(game).Data.WeekDay);
            }
        }

        /// <summary>Picks the open dungeon list's first dungeon and starts it; returns its mission.</summary>
        private static DailyDungeonMission StartDailyDungeon(GameHarness game)
        {
            DailyDungeonListPopup list = game.WaitFor<DailyDungeonListPopup>();
            DailyDungeonItem item = null;
            Assert.True(game.RunUntil(() => (item = list.GetComponentsInChildren<DailyDungeonItem>(true).FirstOrDefault()) != null, 200));
            GameHarness.Field<Button>(item, "_selectButton").onClick.Invoke();
            DailyDungeonMission mission = GameHarness.Field<DailyDungeonMission>(item, "_dailyDungeonMission");
            list.OnStartClick();
            Assert.False(game.Popups.IsOpen<DailyDungeonListPopup>());
            TeamFor(game, "_dailyDungeonMission", mission);
            return mission;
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
                MapInfoPopup info = game.WaitFor<MapInfoPopup>();
                TimedMissionProgress progress = GameHarness.Field<TimedMissionProgress>(info, "_timedMissionProgress");
                Assert.Contains(progress, game.Model.TimedMissionsDynamic.Ref.CurrentMissions);
                info.OnTimedMissionButtonClick();
                TeamFor(game, "_timedMissionProgress", progress);

                // The HUD's timed mission list shows the same missions.
                game.WaitFor<StreetHUD>().ButtonDClick();
                TimedMissionListPopup list = game.WaitFor<TimedMissionListPopup>();
                Assert.True(game.RunUntil(() => list.GetComponentsInChildren<TimedMissionItem>(true).Length == game.Model.TimedMissionsDynamic.Ref.CurrentMissions.Count, 200));
            }
        }
    }
}
