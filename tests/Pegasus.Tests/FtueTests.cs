using System.Collections.Generic;
using System.Linq;
using Pegasus.Combat;
using Pegasus.FirstTimeUserExperience;
using Pegasus.Location;
using Pegasus.Model;
using Pegasus.Model.FirstTimeUserExperience;
using Pegasus.UX.FTUE;
using Pegasus.UX.Popup;
using QuareTor.Sdk.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Pegasus.Tests
{
    /// <summary>
    /// The tutorial: a new player starts on the retirement step; once it is done, the street
    /// step's popup opens over the street HUD and its button completes the step; then the tutorial
    /// battle's giver, its start step over the combat HUD, and on victory its end step before the
    /// mission end popup, offline.
    /// </summary>
    [Collection("Engine")]
    public class FtueTests
    {
        [Fact]
        public void ANewPlayerStartsWithRetirementThenTheStreetAndFirstBattleStepsAreShownAndCompleted()
        {
            using (GameHarness game = new GameHarness().Start())
            {
                FTUEManager ftue = SingletonMonoBehaviour<FTUEManager>.Instance;
                FTUEModel model = game.Model.FTUEModelDynamic.Ref;
                Assert.Equal("FTUE_Step_RetirementScene", ftue.CurrentFTUEStep.Id);
                Assert.True(ftue.ShouldShowRetirementScene());

                game.GameManager.MarkFTUERetirementDone();
                Assert.True(game.RunUntil(() => ftue.CurrentFTUEStep.Id == "FTUE_Step_StreetWelcome"));
                Assert.Contains("FTUE_Step_RetirementScene", model.CompletedFTUESteps);

                game.GameManager.Pipeline.ExecuteCommand(new SetNameCommand(game.Model.Player, "Sam"));
                game.HostLocationScenes();
                game.GameManager.GoToFirstLocation();
                FTUEPopup popup = game.WaitFor<FTUEPopup>(GameHarness.MaxFrames);
                Assert.True(game.Popups.IsOpen<StreetHUD>());
                Assert.Equal("Welcome to the city. Tap the map to travel.", GameHarness.Field<TextMeshProUGUI>(popup, "_text").text);

                popup.OnButtonConfirmClicked();

                Assert.True(game.RunUntil(() => !game.Popups.IsOpen<FTUEPopup>()));
                Assert.Equal("FTUE_Step_FirstBattleStart", ftue.CurrentFTUEStep.Id);
                Assert.Equal(new[] { "FTUE_Step_RetirementScene", "FTUE_Step_StreetWelcome" }, model.CompletedFTUESteps);
                Assert.False(ftue.IsFTUEComplete());

                // The tutorial battle's giver shows its rewards; its team is preselected.
                game.HostCombatScenes();
                CharacterNode giver = null;
                Assert.True(game.RunUntil(() => (giver = Object.FindObjectsOfType<CharacterNode>().FirstOrDefault(node => node.FTUEMission != null)) != null, 500));
                giver.OnPointerDown();
                giver.OnMouseUp();
                LocationCharacterPopup giverPopup = game.WaitFor<LocationCharacterPopup>();
                Assert.NotEmpty(GameHarness.Field<List<Pegasus.UX.Popup.RewardItem>>(giverPopup, "_rewards"));
                giverPopup.OnButtonContinueClick();
                game.WaitFor<TeamSelectionPopup3D>().StartMission();

                // The battle's dialogues are tapped through; its start step shows over the HUD.
                Assert.True(game.RunUntil(() => { game.Popups.Get<DialoguePopup>(dialogue => dialogue.OnClicked()); return game.Popups.IsOpen<FTUEPopup>(); }, 2000));
                game.WaitFor<FTUEPopup>().OnButtonConfirmClicked();
                Assert.True(game.RunUntil(() => CombatVisualization.Instance.CurrentAttacker != null, 2000));
                game.Popups.Get<CombatHUD>(hud => hud.OnAutoplayClicked());

                // On victory the end step shows before the mission end popup, whose Continue ends the tutorial.
                popup = game.WaitFor<FTUEPopup>(5000);
                Assert.Equal("FTUE_Step_FirstBattleEnd", ftue.CurrentFTUEStep.Id);
                Assert.Equal("Well done. Collect your rewards.", GameHarness.Field<TextMeshProUGUI>(popup, "_text").text);
                Assert.False(game.Popups.IsOpen<MissionEndPopup>());
                popup.OnButtonConfirmClicked();
                MissionEndPopup end = game.WaitFor<MissionEndPopup>(5000);
                Assert.True(game.RunUntil(() => GameHarness.Field<GameObject>(end, "_victoryRoot").activeSelf, 100));
                GameHarness.Field<Button>(end, "_victoryButton").onClick.Invoke();
                Assert.True(game.RunUntil(() => game.Popups.IsOpen<StreetHUD>(), 2000));
                Assert.Contains("FTUE_Step_FirstBattleEnd", model.CompletedFTUESteps);
                Assert.Equal(new[] { "FTUE_Battle_01" }, game.Model.FTUEBattlesModelDynamic.Ref.CompletedFTUEBattles);
                Assert.True(ftue.IsFTUEComplete());
            }
        }

        [Fact]
        public void TheLastStepsCompletionSentAgainAfterTheTutorialIsDoneIsIgnored()
        {
            ModelSession s = ModelSession.NewPlayer();
            FTUEModel model = s.Model.FTUEModelDynamic.Ref;
            string last = null;
            while (model.RemainingFTUEList.Count > 0)
            {
                last = model.RemainingFTUEList[0].Id;
                s.Run(new MarkFTUEStepCompleteCommand(model, null, last));
            }

            s.Run(new MarkFTUEStepCompleteCommand(model, null, last));
            Assert.Equal(last, model.CompletedFTUESteps.Last());
            Assert.Equal(model.CompletedFTUESteps.Count, model.CompletedFTUESteps.Distinct().Count());
        }
    }
}
