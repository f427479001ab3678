using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Pegasus.UX.Popup
{
    /// <summary>
    /// Holds a row of RewardItems made from a prefab for a list of model rewards, and plays the
    /// claim animation that takes them away one by one.
    /// </summary>
    public class RewardItemHelper : MonoBehaviour
    {
        [SerializeField] private GameObject _rewardItemPrefab;
        [SerializeField] private Transform _container;
        [SerializeField] private float _claimDelayPerItem = 0.2f;

        private readonly List<RewardItem> _items = new List<RewardItem>();

        /// <summary>
        /// Replaces the shown rewards. Unavailable rewards are shown dimmed.
        /// </summary>
        public void SetRewards(List<Model.RewardItem> rewards, bool unavailable)
        {
            ClearHolder();

            for (int i = 0; i < rewards.Count; i++)
            {
                GameObject go = Instantiate(_rewardItemPrefab, _container);
                go.SetActive(true);
                RewardItem item = go.GetComponent<RewardItem>();
                item.Init(rewards[i]);
                item.SetAvailability(!unavailable);
                _items.Add(item);
            }
        }

        public void ClearHolder()
        {
            for (int i = 0; i < _items.Count; i++)
            {
                Destroy(_items[i].gameObject);
            }

            _items.Clear();
        }

        /// <summary>
        /// Hides the rewards one after another, then calls onDone.
        /// </summary>
        public void ShowClaimAnimation(Action onDone)
        {
            StartCoroutine(ClaimAnimation(onDone));
        }

        private IEnumerator ClaimAnimation(Action onDone)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                yield return new WaitForSeconds(_claimDelayPerItem);
                _items[i].gameObject.SetActive(false);
            }

            onDone?.Invoke();
        }
    }
}
