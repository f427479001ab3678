using Pegasus.FirstTimeUserExperience;
using Pegasus.Model;
using Pegasus.Model.FirstTimeUserExperience;
using Pegasus.UX.FTUE;
using Pegasus.UX.Popup;
using QuareTor.Sdk.Core;
using TMPro;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// The tutorial (job 6): a new player starts on the retirement step; once it is done, the street
    /// step's popup opens over the street HUD and its button completes the step, offline.
    /// </summary>
    [Collection("Engine")]
    public class FtueTests
    {
        [Fact]
        public void ANewPlayerStartsWithRetirementThenTheStreetStepIsShownAndCompleted()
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
            }
        }
    }
}
