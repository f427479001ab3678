using System;
using Pegasus.Model.Character;
using TMPro;
using UnityEngine;

namespace Pegasus.UX.CharacterRoster
{
    /// <summary>
    /// One XP item of the upgrade tab. A click hands the item to the callback given to Init, which
    /// moves it between the inventory and the selection and sets Selected.
    /// </summary>
    public class XpInventoryItem : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _nameText;
        [SerializeField] private GameObject _selectedRoot;

        private XpItemModel _xpItemModel;
        private Action<XpInventoryItem> _onClicked;
        private bool _selected;

        public XpItemModel XpItemModel
        {
            get { return _xpItemModel; }
        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                UXHelpers.GameObjectSetActive(_selectedRoot, value);
            }
        }

        public void Init(XpItemModel xpItemModel, Action<XpInventoryItem> onClicked)
        {
            _xpItemModel = xpItemModel;
            _onClicked = onClicked;
            _nameText.text = Localization.Instance.GetXPItemName(xpItemModel.Id);
            Selected = false;
        }

        public void OnClicked()
        {
            if (_onClicked != null)
            {
                _onClicked(this);
            }
        }
    }
}
