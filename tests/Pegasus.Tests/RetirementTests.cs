using System.Linq;
using Pegasus.Model.Missions;
using Pegasus.Story;
using Pegasus.UX.Popup;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// The retirement scene: a fresh save starts there (FTUE); RetirementController plays the
    /// prequel, the dialogue offers the story choice, the retire timeline ends, the conclusion
    /// completes the tutorial step, and the case-completed screen returns to the street.
    /// </summary>
    [Collection("Engine")]
    public class RetirementTests
    {
        [Fact]
        public void RetirementSceneTakesTheChoiceCompletesTheStepAndReturnsToTheStreet()
        {
            using (GameHarness game = new GameHarness().Start())
            {
                Assert.Equal("RetirementScene", SceneManager.LastLoadedSceneName);
                game.RunUntil(() => SceneManager.GetActiveScene().name == "RetirementScene");

                new GameObject("MainCamera").AddComponent<MainCamera>();
                // The scene's controller with its three timelines, one second each as the scene's
                // timeline assets would give them a length.
                GameObject sceneObject = new GameObject("RetirementController");
                sceneObject.SetActive(false);
                RetirementController controller = sceneObject.AddComponent<RetirementController>();
                PlayableDirector[] directors = sceneObject.GetComponentsInChildren<PlayableDirector>(true);
                foreach (PlayableDirector director in directors)
                {
                    typeof(PlayableDirector).GetProperty("duration").SetValue(director, 1.0);
                }
                sceneObject.SetActive(true);

                // The prequel pauses on the choice dialogue of the FTUE step (narrative 1).
                DialoguePopup dialogue = game.WaitFor<DialoguePopup>();
                dialogue.OnClicked();
                dialogue.OnClicked();
                NarrativeChoice[] choices = dialogue.GetComponentsInChildren<NarrativeChoice>(true);
                Assert.Equal(2, choices.Length);

                // Tapping the first choice turns to its page (narrative 2); its last line ends the
                // dialogue and the prequel plays on.
                choices[0].GetComponentInChildren<Button>(true).onClick.Invoke();
                game.RunUntil(() => dialogue.GetComponentsInChildren<NarrativeChoice>(true).Length == 0, 10);
                dialogue.OnClicked();
                Assert.True(game.RunUntil(() => !game.Popups.IsOpen<DialoguePopup>(), 10));

                // The scene's retire button plays the retire timeline; its end records the conclusion.
                directors.Single(director => director.name == "_directorRetire").Play();
                Assert.True(game.RunUntil(() => game.Popups.IsOpen<DialoguePopup>(), 200));
                Assert.Contains("FTUE_Step_RetirementScene", game.Model.FTUEModelDynamic.Ref.CompletedFTUESteps);
                Assert.False(game.Model.FTUEModelDynamic.Ref.ShouldShowRetirementScene());

                game.Popups.Get<DialoguePopup>(popup => popup.OnClicked());
                CaseCompletedPopup completed = game.WaitFor<CaseCompletedPopup>();

                // The fade-out's end returns to the street, where a nameless player first picks a
                // character (the new player's job from there).
                completed.OnClick();
                completed.OnFadeOutEffectCompleted();
                game.WaitFor<PlayerCharacterSelectionPopup>();
                Assert.False(game.Popups.IsOpen<CaseCompletedPopup>());
            }
        }
    }
}
