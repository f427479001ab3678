using System;
using Pegasus.Utils;
using TMPro;
using UnityEngine;

namespace Pegasus.UX.Popup
{
    /// <summary>
    /// Character icon of the battle debug screen: a character id with a rarity and level the
    /// tester can change freely. A click hands the id and the item to the callback given to Init.
    /// </summary>
    public class DebugCharacterRosterItem : MonoBehaviour
    {
        [SerializeField] private UnityEngine.UI.Image _portrait;
        [SerializeField] private TextMeshProUGUI _nameText;
        [SerializeField] private TextMeshProUGUI _rarityText;
        [SerializeField] private TextMeshProUGUI _levelText;

        private string _id;
        private int _rarity;
        private int _level;
        private int _classId;
        private Action<string, DebugCharacterRosterItem> _onClicked;

        public string Id
        {
            get { return _id; }
        }

        public int Rarity
        {
            get { return _rarity; }
        }

        public int Level
        {
            get { return _level; }
        }

        public int ClassId
        {
            get { return _classId; }
        }

        public void Init(string id, int rarity, int level, int classId, Action<string, DebugCharacterRosterItem> onClicked)
        {
            _id = id;
            _classId = classId;
            _onClicked = onClicked;
            _nameText.text = id;
            CharacterRosterIconHolder.AsyncSetIcon(_portrait, CharacterHelpers.GetCharacterVisualId(id));
            SetRarity(rarity);
            SetLevel(level);
        }

        /// <summary>
        /// No range check: the debug screen may ask for any value.
        /// </summary>
        public void SetRarity(int rarity)
        {
            _rarity = rarity;
            _rarityText.text = rarity.ToString();
        }

        public void SetLevel(int level)
        {
            _level = level;
            _levelText.text = level.ToString();
        }

        public void OnClicked()
        {
            if (_onClicked != null)
            {
                _onClicked(_id, this);
            }
        }
    }
}
