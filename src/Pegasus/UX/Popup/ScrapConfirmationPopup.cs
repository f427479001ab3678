/*
 * Confirms scrapping a character from the roster. Init stores the character, inventory and roster,
 * then subscribes to loading of the evolution-materials model; when it arrives the model is kept
 * and the texts are drawn. Drawing uses a stored reward entry's first character when one is set,
 * otherwise the given character. Confirming runs the scrap command, consumes a reward, refreshes
 * the roster on its first tab and closes; cancelling only plays a sound and closes.
 */
using Pegasus.Model.Character;
using UnityEngine;
using QuareTor.Sdk.UX.Popup;
using TMPro;
using QuareTor.Sdk.Audio;
using QuareTor.Sdk.Core;
using System.Collections;

namespace Pegasus.UX.Popup
{
    public class ScrapConfirmationPopup : PopupBase
    {
        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private TextMeshProUGUI _notification;
        [SerializeField] private TextMeshProUGUI _characterInfo;
        [SerializeField] private TextMeshProUGUI _cancelButton;
        [SerializeField] private TextMeshProUGUI _okButton;
        [SerializeField] private EvolutionMaterialItem _reward;

        private CharacterModel _character;
        private CharacterRosterPopup _roster;
        private CharacterInventoryModel _inventory;
        private EvolutionMaterialContainerModel _materials;
        private Pegasus.Model.RewardEntry _rewardEntry;

        /// <summary>
        /// Audio event names with inspector-overridable defaults; the keep event plays on cancel,
        /// the scrap event on ok.
        /// </summary>
        [SerializeField] private string _audioEventNameKeep = "Street/UI/UI_KeepDuplicate";
        [SerializeField] private string _audioEventNameScrap = "Street/UI/UI_ScrapDuplicate";

        public void Init(CharacterModel character, CharacterInventoryModel inventory ,CharacterRosterPopup roster)
        {
            _inventory = inventory;
            _character = character;
            _roster = roster;
            // Texts are first drawn from this callback, not from Init directly, so the labels stay
            // unset until the materials model has been delivered.
            GameManager.Instance.SubscribeToModelLoading(GameManager.Instance.PegasusModel.EvolutionMaterialsDynamic , (model) =>
            {
                _materials = model;
                UpdateVisualization();
            });
        }

        /// <summary>
        /// Coroutine that checks AllModelsLoaded each frame and draws once both the inventory and
        /// the materials model are set.
        /// </summary>
        private IEnumerator WaitForModels()
        {
            yield return new WaitUntil(AllModelsLoaded);
            Debug.Log("Model loaded!");
            UpdateVisualization();
        }

        private bool AllModelsLoaded()
        {
            return
                _inventory != null &&
                _materials != null;
        }

        public void UpdateVisualization()
        {
            // With a reward entry, every value comes from its first reward item, so the entry
            // needs at least one item with a character; the cancel label then reads keep instead
            // of cancel.
            if (_rewardEntry != null)
            {
                 _title.text = Localization.Instance.GetText("LOC_UI_DUPLICATE_CONFIRMATION_TITLE{character}", Localization.Instance.GetCharacterName(_rewardEntry.RewardItems[0].CharacterItem.Id));
            _notification.text = Localization.Instance.GetText("LOC_UI_SCRAP_CONFIRMATION_NOTIFICATION");
            _cancelButton.text = Localization.Instance.GetText("LOC_UI_KEEP");
            _okButton.text = Localization.Instance.GetText("LOC_UI_ROSTER_BUTTON_SCRAP");
            _characterInfo.text = "Character\n" +
                "Rarity: " + _rewardEntry.RewardItems[0].CharacterItem.Progression.Rarity + "\n" +
                "Level: " + _rewardEntry.RewardItems[0].CharacterItem.Progression.Level + "\n" +
                "Name :" + Localization.Instance.GetCharacterName(_rewardEntry.RewardItems[0].CharacterItem.Id) + "\n";
            }
            else
            {
                 _title.text = Localization.Instance.GetText("LOC_UI_SCRAP_CONFIRMATION_TITLE{character}", Localization.Instance.GetCharacterName(_character.Id));
        _notification.text = Localization.Instance.GetText("LOC_UI_SCRAP_CONFIRMATION_NOTIFICATION");
        _cancelButton.text = Localization.Instance.GetText("LOC_UI_CANCEL");
        _okButton.text = Localization.Instance.GetText("LOC_UI_ROSTER_BUTTON_SCRAP");
        _characterInfo.text = "Character\n" +
            "Rarity: " + _character.Progression.Rarity + "\n" +
            "Level: " + _character.Progression.Level + "\n" +
            "Name :" + Localization.Instance.GetCharacterName(_character.Id) + "\n";
            }
           
        }

        public void OnButtonCancelClick()
        {
            SingletonMonoBehaviour<AudioEventManager>.Instance.PlayEvent(_audioEventNameKeep, null);
            SingletonMonoBehaviour<QuareTor.Sdk.UX.Popup.PopupManager>.Instance.Close<ScrapConfirmationPopup>();
        }

        public override void OnClose()
        {
            // Clearing the entry makes the next opening draw from the plain character unless an
            // entry is set again.
            _rewardEntry = null;
            base.OnClose();
        }

        public void OnButtonOkClick()
        {
            SingletonMonoBehaviour<AudioEventManager>.Instance.PlayEvent(_audioEventNameScrap, null);
            // The scrap command runs before the next line reads the reward count.
            GameManager.Instance.Pipeline.ExecuteCommand(new ScrapCharacterCommand(_inventory, GameManager.Instance.PegasusModel.Cashier, _character));
            // Passes the last entry's index, count minus one; e.g. with five entries the index is
            // 4.
            GameManager.Instance.ConsumeReward(GameManager.Instance.PegasusModel.Cashier.RewardEntryCount - 1);
            // The roster is redrawn after the scrap and switched to its first tab before this
            // popup closes.
            _roster.UpdateRosterVisualisation();
            _roster.OpenTab(0);
            SingletonMonoBehaviour<QuareTor.Sdk.UX.Popup.PopupManager>.Instance.Close<ScrapConfirmationPopup>();
        }
    }
}
