using System;
using System.Collections.Generic;
using Pegasus.Model;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using UnityEngine;

namespace Pegasus.UX.Popup
{
    /// <summary>
    /// Shows the items of one or more reward entries and grants them: every entry not consumed yet
    /// is consumed through GameManager.ConsumeReward when the popup is given it, so closing early
    /// loses nothing. Closing runs the opener's callback.
    /// </summary>
    public class RewardPopup : PopupBase
    {
        [SerializeField] private GameObject _rewardItemPrefab;
        [SerializeField] private Transform _rewardContainer;

        private readonly List<RewardItem> _items = new List<RewardItem>();
        private Action _onClosed;

        public void Init(RewardEntry rewardEntry, Action onClosed = null)
        {
            Init(new List<RewardEntry> { rewardEntry }, onClosed);
        }

        public void Init(List<RewardEntry> rewardEntries, Action onClosed = null)
        {
            _onClosed = onClosed;
            Clear();

            for (int i = 0; i < rewardEntries.Count; i++)
            {
                RewardEntry entry = rewardEntries[i];
                if (entry == null)
                {
                    continue;
                }

                for (int j = 0; j < entry.RewardItems.Count; j++)
                {
                    GameObject go = Instantiate(_rewardItemPrefab, _rewardContainer);
                    go.SetActive(true);
                    RewardItem item = go.GetComponent<RewardItem>();
                    item.Init(entry.RewardItems[j]);
                    _items.Add(item);
                }

                if (!entry.IsConsumed)
                {
                    SingletonMonoBehaviour<GameManager>.Instance.ConsumeReward(entry.Id);
                }
            }
        }

        public void ButtonCloseClick()
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Close<RewardPopup>();
        }

        public override void OnClose()
        {
            base.OnClose();
            Clear();
            Action onClosed = _onClosed;
            _onClosed = null;
            onClosed?.Invoke();
        }

        private void Clear()
        {
            for (int i = 0; i < _items.Count; i++)
            {
                Destroy(_items[i].gameObject);
            }

            _items.Clear();
        }
    }
}
