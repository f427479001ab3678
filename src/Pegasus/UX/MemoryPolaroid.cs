using System;
using QuareTor.Sdk.Core;
using Pegasus.Model;
using Pegasus.Model.Character;
using TMPro;
using UnityEngine;

namespace Pegasus.UX
{
    /// <summary>
    /// A memory shown as a photo: name, level, rarity, tag icon and the slot piece it fits. Used
    /// for the memories of the inventory and for a character's memory slots; a slot without a
    /// memory shows its empty side, and a click on it asks for the inventory filtered to that
    /// slot. A click on a memory hands it, with the character holding it, to the callback.
    /// </summary>
    public class MemoryPolaroid : MonoBehaviour
    {
        /// <summary>
        /// The slot this polaroid stands for when it shows a character's empty slot.
        /// </summary>
        [SerializeField] private MemorySlotType _slot;
        [SerializeField] private GameObject _memoryRoot;
        [SerializeField] private GameObject _emptyRoot;
        [SerializeField] private TextMeshProUGUI _nameText;
        [SerializeField] private TextMeshProUGUI _levelText;
        [SerializeField] private RarityHelper _rarity;
        [SerializeField] private UnityEngine.UI.Image _tagIcon;
        [SerializeField] private GameObject[] _slotPieces;

        private MemoryModel _memory;
        private CharacterModel _character;
        private Action<MemorySlotType> _onEmptySlotClicked;
        private Action<MemoryModel, CharacterModel> _onMemoryClicked;

        public MemoryModel Memory
        {
            get { return _memory; }
        }

        /// <summary>
        /// memory may be null for an empty slot; character is null for a memory of the inventory.
        /// </summary>
        public void Init(MemoryModel memory, CharacterModel character, Action<MemorySlotType> onEmptySlotClicked, Action<MemoryModel, CharacterModel> onMemoryClicked)
        {
            _memory = memory;
            _character = character;
            _onEmptySlotClicked = onEmptySlotClicked;
            _onMemoryClicked = onMemoryClicked;

            UXHelpers.GameObjectSetActive(_memoryRoot, memory != null);
            UXHelpers.GameObjectSetActive(_emptyRoot, memory == null);

            MemorySlotType slot = memory != null ? memory.Slot : _slot;
            for (int i = 0; i < _slotPieces.Length; i++)
            {
                UXHelpers.GameObjectSetActive(_slotPieces[i], (int)slot == i);
            }

            if (memory == null)
            {
                return;
            }

            _nameText.text = Localization.Instance.GetMemoryName(memory.Id);
            // Level 1 shows no level, level 3 shows "+3", as on the editing popup.
            UXHelpers.GameObjectSetActive(_levelText.gameObject, memory.Level > 1);
            _levelText.text = "+" + memory.Level;
            _rarity.SetRarity(memory.Rarity);

            Memories definition = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager
                .GetContent<MemoriesList>("BinaryGed/MemoriesList").Find(m => m.Id == memory.Id);
            _tagIcon.sprite = AssetHolder<MemoryTagIconHolder>.Instance.GetIconById(definition.TagId);
        }

        public void OnClicked()
        {
            if (_memory == null)
            {
                if (_onEmptySlotClicked != null)
                {
                    _onEmptySlotClicked(_slot);
                }
            }
            else if (_onMemoryClicked != null)
            {
                _onMemoryClicked(_memory, _character);
            }
        }
    }
}
