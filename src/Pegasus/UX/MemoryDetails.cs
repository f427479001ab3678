/*
 * Detail panel for one memory. Init fills in the name, effects, level, rarity, the piece for the
 * memory's slot and the tag name, and picks the assign or remove button depending on whether a
 * character is given. The button handlers call the callbacks passed to Init, open the editing
 * popup or hide the panel, so Init must run before any button is used.
 */
using System;
using UnityEngine;
using TMPro;
using Pegasus.Model.Character;
using Pegasus.Model;
using QuareTor.Sdk.UX.Popup;
using Pegasus.UX.Popup;

namespace Pegasus.UX
{
    public class MemoryDetails : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _memoryName;
        [SerializeField]
        private TextMeshProUGUI _effects;
        [SerializeField]
        private TextMeshProUGUI _tagNameAndBonus;
        [SerializeField]
        private GameObject[] _memoryPieces;
        [SerializeField]
        private TextMeshProUGUI _memorylevel;
        [SerializeField]
        private RarityHelper _rarity;
        [SerializeField]
        private GameObject _assignButton;
        [SerializeField]
        private GameObject _removeButton;

        private MemoryModel _memory;
        private CharacterModel _character;
        private MemoryInventoryModel _inventory;
        private Action _onAssignMemory;
        private Action _onRemoveMemory;

        public void Init(MemoryModel memory, CharacterModel character, Action onAssignMemory, Action onRemoveMemory)
        {
            _memory = memory;
            _character = character;
            _onAssignMemory = onAssignMemory;
            _onRemoveMemory = onRemoveMemory;

            _memoryName.text = Localization.Instance.GetMemoryName(memory.Id);

            _effects.text = UXHelpers.GetMemoryDescription(memory, false);
            for (int i = 0; i < _memoryPieces.Length; i++)
            {
                // Only the piece whose index equals the slot's integer value stays active. For
                // example, slot value 2 shows _memoryPieces[2] and hides the rest. A value outside
                // the array hides every piece.
                _memoryPieces[i].SetActive((int)memory.Slot == i);
            }

            _rarity.SetRarity(memory.Rarity);

            _memorylevel.text = Localization.Instance.GetText("LOC_UI_LEVEL_X", memory.Level);

            // With no character only assign is shown; with a character only remove is shown.
            _assignButton.SetActive(character == null);
            _removeButton.SetActive(character != null);

            // The tag id comes from the content entry with the same id, not from the model passed
            // in.
            Memories fullMemory = GameManager.Instance.Pipeline.ContentManager.GetContent<MemoriesList>("BinaryGed/MemoriesList").Find(m => m.Id == memory.Id);
            _tagNameAndBonus.text = Localization.Instance.GetMemoryTagName(fullMemory.TagId);
        }

        public void OnStrengthenPressed()
        {
            PopupManager.Instance.Open<MemoryEditingPopup>(PopupManager.OpenFlags.Additive, (popup) =>
            {
                popup.Init(_memory, _character);
            });
            // The panel hides itself right after it asks for the additive popup.
            gameObject.SetActive(false);
        }

        public void OnRemovePressed()
        {
            _onRemoveMemory?.Invoke();
        }

        public void OnAssignPressed()
        {
            _onAssignMemory?.Invoke();
        }

        public void OnClosePressed()
        {
            gameObject.SetActive(false);
        }
    }
}
