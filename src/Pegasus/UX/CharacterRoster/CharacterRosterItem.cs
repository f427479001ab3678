using System;
using System.Collections.Generic;
using QuareTor.Sdk.Core;
using Pegasus.Model.Character;
using Pegasus.Utils;
using TMPro;
using UnityEngine;

namespace Pegasus.UX.CharacterRoster
{
    /// <summary>
    /// One character icon in a roster list: portrait, level, rarity and alignment. It shows a
    /// character of the player's inventory (Init), a friend's character (InitAsFriend) or an enemy
    /// (InitAsEnemy). A click reports the character's RefId, or the friend's index, to the
    /// callback given to Init.
    /// </summary>
    public class CharacterRosterItem : MonoBehaviour
    {
        [SerializeField] private UnityEngine.UI.Image _portrait;
        [SerializeField] private TextMeshProUGUI _levelText;
        [SerializeField] private RarityHelper _rarity;
        [SerializeField] private UnityEngine.UI.Image _alignmentIcon;
        [SerializeField] private List<Sprite> _alignmentSprites;
        [SerializeField] private GameObject _selectedRoot;
        [SerializeField] private GameObject _reservedRoot;
        [SerializeField] private GameObject _notSelectableRoot;
        [SerializeField] private GameObject _bonusRoot;
        [SerializeField] private TextMeshProUGUI _bonusText;
        [SerializeField] private TextMeshProUGUI _playerNameText;

        private CharacterModel _character;
        private Action<long, CharacterRosterItem> _onSelected;
        private Action<long, CharacterRosterItem> _onInfo;
        private long _friendIndex;
        private string _friendCharacterId;
        private bool _selectable;
        private bool _isSelected;

        /// <summary>
        /// The inventory character shown, null for a friend or an enemy.
        /// </summary>
        public CharacterModel Character
        {
            get { return _character; }
        }

        public string FriendCharacterId
        {
            get { return _friendCharacterId; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
        }

        /// <summary>
        /// A character that is not selectable is still shown, marked, and ignores clicks.
        /// </summary>
        public void Init(CharacterModel character, Action<long, CharacterRosterItem> onSelected, Action<long, CharacterRosterItem> onInfo, bool reserved, bool selectable)
        {
            _character = character;
            _friendCharacterId = null;
            _onSelected = onSelected;
            _onInfo = onInfo;
            _selectable = selectable;

            UXHelpers.GameObjectSetActive(_reservedRoot, reserved);
            UXHelpers.GameObjectSetActive(_notSelectableRoot, !selectable);
            UXHelpers.GameObjectSetActive(_playerNameText.gameObject, false);
            SetBonus(0);
            SetSelected(false);
            UpdateVisualization();
        }

        /// <summary>
        /// Shows another player's character; a click reports index instead of a RefId.
        /// </summary>
        public void InitAsFriend(string characterId, Action<long, CharacterRosterItem> onSelected, long index, int level, int rarity, string playerName)
        {
            _character = null;
            _friendCharacterId = characterId;
            _friendIndex = index;
            _onSelected = onSelected;
            _onInfo = null;
            _selectable = true;

            UXHelpers.GameObjectSetActive(_reservedRoot, false);
            UXHelpers.GameObjectSetActive(_notSelectableRoot, false);
            SetBonus(0);
            SetSelected(false);

            _playerNameText.text = playerName;
            UXHelpers.GameObjectSetActive(_playerNameText.gameObject, !string.IsNullOrEmpty(playerName));
            SetVisuals(characterId, level, rarity, SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager
                .GetContent<Pegasus.Model.CharactersList>("BinaryGed/CharactersList").Find(a => a.Id == characterId).ClassId);
        }

        /// <summary>
        /// Shows an opponent by its id and alignment only: no level, no rarity, no clicks.
        /// </summary>
        public void InitAsEnemy(string characterId, int alignmentId)
        {
            _character = null;
            _friendCharacterId = null;
            _onSelected = null;
            _onInfo = null;
            _selectable = false;

            UXHelpers.GameObjectSetActive(_reservedRoot, false);
            UXHelpers.GameObjectSetActive(_notSelectableRoot, false);
            UXHelpers.GameObjectSetActive(_playerNameText.gameObject, false);
            SetBonus(0);
            SetSelected(false);
            SetVisuals(characterId, 0, 0, alignmentId);
        }

        /// <summary>
        /// Redraws the inventory character, for example after an upgrade or evolve.
        /// </summary>
        public void UpdateVisualization()
        {
            if (_character == null)
            {
                return;
            }

            SetVisuals(_character.Id, _character.Progression.Level, _character.Progression.Rarity,
                _character.GetAlignment(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager));
        }

        public void SetSelected(bool selected)
        {
            _isSelected = selected;
            UXHelpers.GameObjectSetActive(_selectedRoot, selected);
        }

        /// <summary>
        /// A bonus of 0 hides the bonus label.
        /// </summary>
        public void SetBonus(int bonus)
        {
            UXHelpers.GameObjectSetActive(_bonusRoot, bonus != 0);
            _bonusText.text = "+" + bonus;
        }

        public Sprite GetAlignmentIcon()
        {
            return _alignmentIcon.sprite;
        }

        public void OnClicked()
        {
            if (!_selectable || _onSelected == null)
            {
                return;
            }

            _onSelected(_character != null ? _character.RefId : _friendIndex, this);
        }

        public void OnInfoClicked()
        {
            if (_onInfo != null && _character != null)
            {
                _onInfo(_character.RefId, this);
            }
        }

        /// <summary>
        /// A level of 0 hides the level label. Alignment ids start at 1, so alignment 1 shows the
        /// first sprite.
        /// </summary>
        private void SetVisuals(string characterId, int level, int rarity, int alignmentId)
        {
            CharacterRosterIconHolder.AsyncSetIcon(_portrait, CharacterHelpers.GetCharacterVisualId(characterId));

            UXHelpers.GameObjectSetActive(_levelText.gameObject, level > 0);
            _levelText.text = level.ToString();

            UXHelpers.GameObjectSetActive(_rarity.gameObject, rarity > 0);
            if (rarity > 0)
            {
                _rarity.SetRarity(rarity);
            }

            if (alignmentId > 0 && alignmentId <= _alignmentSprites.Count)
            {
                _alignmentIcon.sprite = _alignmentSprites[alignmentId - 1];
            }
        }
    }
}
