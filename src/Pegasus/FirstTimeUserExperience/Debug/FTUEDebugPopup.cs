using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Model.Combat;
using UnityEngine;

namespace Pegasus.FirstTimeUserExperience.Debug
{
    /// <summary>
    /// Debug builds only: asks once whether to play the tutorial. The answer is kept in PlayerPrefs
    /// under "FTUEChoice" ("Play" or "Skip"), and the game then enters its first scene as it does
    /// on later starts with a stored answer.
    /// </summary>
    public class FTUEDebugPopup : PopupBase
    {
        private const string FTUE_CHOICE_KEY = "FTUEChoice";

        public void OnPlayClicked()
        {
            Choose(true);
        }

        public void OnSkipClicked()
        {
            Choose(false);
        }

        private void Choose(bool play)
        {
            PlayerPrefs.SetString(FTUE_CHOICE_KEY, play ? "Play" : "Skip");
            PlayerPrefs.Save();

            GameManager gameManager = SingletonMonoBehaviour<GameManager>.Instance;
            FTUEManager ftueManager = SingletonMonoBehaviour<FTUEManager>.Instance;
            SingletonMonoBehaviour<PopupManager>.Instance.Close(this);

            gameManager.Pipeline.ExecuteCommand(new ClearCombatCommand(gameManager.PegasusModel));
            ftueManager.SetShouldPlayFTUE(play);
            if (play)
            {
                gameManager.GoToRetirementSceneOrFirstLocation();
            }
            else
            {
                gameManager.GoToFirstLocation();
            }
        }
    }
}
