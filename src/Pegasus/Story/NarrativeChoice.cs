/*
 * Shows one story choice as a button; clicking it records the choice as the case route and turns
 * the dialogue popup to the page the choice leads to.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Model;
using Pegasus.Model.Missions;
using Pegasus.UX;
using Pegasus.UX.Popup;

namespace Pegasus.Story
{
    public class NarrativeChoice : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _choiceText = default;
        [SerializeField] private Button _choiceButton = default;

        internal void Init(Narrative narrative)
        {
            _choiceText.text = Localization.Instance.GetText(narrative.NarrativeLoc);

            // Clearing first keeps a reused button from also firing the choice from an earlier
            // Init.
            _choiceButton.onClick.RemoveAllListeners();
            _choiceButton.onClick.AddListener(() => TriggerSequence(narrative));
        }

        private void TriggerSequence(Narrative narrative)
        {
            Debug.Log("Trigger moment:" + narrative.Choice);
            // Waits for the case container model, which SelectCaseRouteCommand acts on, before
            // turning the dialogue page.
            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.LoadModel(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.CaseContainerDynamic, (CaseContainerModel model) =>
            {
                SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new SelectCaseRouteCommand(model, narrative.Choice));
                SingletonMonoBehaviour<PopupManager>.Instance.Get<DialoguePopup>((DialoguePopup popup) => popup.TurnToPage(narrative.TurnToPage));
            });
        }
    }
}
