using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.FirstTimeUserExperience;
using Pegasus.Model;
using Pegasus.Model.FirstTimeUserExperience;
using TMPro;
using UnityEngine;

namespace Pegasus.UX.FTUE
{
    /// <summary>
    /// Shows the current tutorial step over the popup it belongs to: the step's narrative text and
    /// a highlight over its Target widget. Confirming marks the step complete and moves the
    /// tutorial to the next step.
    /// </summary>
    public class FTUEPopup : PopupBase
    {
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private FTUEHighlight _highlight;

        private Pegasus.Model.FTUE _step;

        public void Init()
        {
            FTUEManager ftueManager = SingletonMonoBehaviour<FTUEManager>.Instance;
            _step = ftueManager.CurrentFTUEStep;
            ftueManager.ExecuteFTUEPreRunner();

            NarrativeList narratives = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<NarrativeList>("BinaryGed/NarrativeList");
            Narrative narrative = narratives != null ? narratives.Find(n => n.NarrativeId == _step.NarrativeID) : null;
            _text.text = narrative != null ? Localization.Instance.GetText(narrative.NarrativeLoc) : string.Empty;

            RectTransform target = FindTarget(_step.SceneName, _step.Target);
            _highlight.gameObject.SetActive(target != null);
            if (target != null)
            {
                _highlight.CopyRectProperties(target);
            }
        }

        public void OnButtonConfirmClicked()
        {
            GameManager gameManager = SingletonMonoBehaviour<GameManager>.Instance;
            gameManager.SubscribeToModelLoading(gameManager.PegasusModel.FTUEModelDynamic, (FTUEModel model) =>
            {
                FTUEManager ftueManager = SingletonMonoBehaviour<FTUEManager>.Instance;
                gameManager.Pipeline.ExecuteCommand(new MarkFTUEStepCompleteCommand(model, gameManager.PegasusModel.Combat, _step.Id));
                ftueManager.SetCurrentFTUEStep(model.GetNextFTUEStep());
                ftueManager.OnFTUEStepDone();
                SingletonMonoBehaviour<PopupManager>.Instance.Close(this);
            });
        }

        /// <summary>
        /// The widget named target under the open popup named popupName, null when either is
        /// missing.
        /// </summary>
        private RectTransform FindTarget(string popupName, string target)
        {
            if (string.IsNullOrEmpty(popupName) || string.IsNullOrEmpty(target))
            {
                return null;
            }

            foreach (PopupBase popup in SingletonMonoBehaviour<PopupManager>.Instance.GetComponentsInChildren<PopupBase>(true))
            {
                if (popup.name != popupName)
                {
                    continue;
                }

                foreach (RectTransform child in popup.GetComponentsInChildren<RectTransform>(true))
                {
                    if (child.name == target)
                    {
                        return child;
                    }
                }
            }

            return null;
        }
    }
}
