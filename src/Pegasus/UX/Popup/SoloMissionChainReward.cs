/*
 * Shows one milestone reward slot, toggling between a claimed marker and a mystery marker
 * depending on whether the reward entry has been consumed.
 */
using QuareTor.Sdk.Core;
using Pegasus.Model.Missions;
using Pegasus.Model.Shop;
using UnityEngine;
using Pegasus.Model;

namespace Pegasus.UX.Popup
{
    public class SoloMissionChainReward : MonoBehaviour
    {
        [SerializeField] private RewardItem _rewardItem;
        [SerializeField] private GameObject _rewardClaimed;
        [SerializeField] private GameObject _rewardMistery;

        public void Init(RewardEntry rewardEntry)
        {
            _rewardItem.Init(null); //We don't want multipliers and particles
            // Exactly one of the two markers ends up active. rewardEntry must not be null.
            if(rewardEntry.IsConsumed)
            {
                _rewardClaimed.SetActive(true);
                _rewardMistery.SetActive(false);
            }
            else
            {
                _rewardClaimed.SetActive(false);
                _rewardMistery.SetActive(true);
            }
        }
    }
}
