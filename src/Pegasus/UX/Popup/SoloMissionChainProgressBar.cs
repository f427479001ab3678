/*
 * Fills a mission-chain progress bar for one map location. It finds each mission set that belongs
 * to that location and is currently active. It shows one container per mission, fills the missions
 * already won in the streak, and turns on reward markers at the milestone positions. For the
 * detailed markers, it also initialises each one with the first or second milestone reward entry.
 */
using System;
using Pegasus.Model;
using Pegasus.Model.Missions;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
    public class SoloMissionChainProgressBar : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] _missionContainers;

        [SerializeField]
        private Image[] _missionFillers;

        [SerializeField]
        private GameObject[] _rewards;

        [SerializeField]
        private SoloMissionChainReward[] _rewardsDetailed;

        public void Init(SoloClueModel _soloClueModel, string locationId)
        {
            if (_soloClueModel == null)
            {
                return;
            }

            // Every matching active set rewrites the same UI, so when several sets match, the last
            // one decides what is shown.
            foreach (SoloClueMissionSet soloClueMissionSet in _soloClueModel.MissionSets)
            {
                if (soloClueMissionSet.MapLocationId != locationId || !soloClueMissionSet.IsActive(QuareTor.Sdk.Core.SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time, QuareTor.Sdk.Core.SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier))
                {
                    continue;
                }

                int max = 0;
                int current = 0;

                max = soloClueMissionSet.MissionCount;
                current = soloClueMissionSet.WinStreak;

                // The loop is bounded by _missionContainers, so _missionFillers must be at least
                // as long. For example, max 5 and current 2 show containers 0 to 4 and enable
                // fillers 0 and 1.
                for (int i = 0; i < _missionContainers.Length; i++)
                {
                    _missionContainers[i].SetActive(i < max);
                    _missionFillers[i].enabled = (i < current);
                }

                //RewardItem list and checkmarks to load depends on 2 integers (up to 2 checkmarks)
                int[] checkmarkToLoad = soloClueMissionSet.MilestoneRewardPoints;
                // Milestone values are positions counted from 1. Each entry is paired with its
                // reward by index: the first milestone with Ms1, the second with Ms2.
                RewardEntry reward1 = QuareTor.Sdk.Core.SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetRewardEntryById(soloClueMissionSet.Ms1RewardEntryId);
                RewardEntry reward2 = QuareTor.Sdk.Core.SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetRewardEntryById(soloClueMissionSet.Ms2RewardEntryId);

                //Obsolete list of single images
                if (_rewards != null)
                {
                    for (int i = 0; i < _rewards.Length; i++)
                    {
                        // For example, MilestoneRewardPoints {3, 5} turns on slots 2 and 4 and
                        // hides every other slot.
                        bool reward = (checkmarkToLoad.Length > 0 && checkmarkToLoad[0] == i + 1) || (checkmarkToLoad.Length > 1 && checkmarkToLoad[1] == i + 1);
                        _rewards[i].SetActive(reward);
                    }
                }

                //Load the new one
                if (_rewardsDetailed != null)
                {
                    for (int i = 0; i < _rewardsDetailed.Length; i++)
                    {
                        bool reward = (checkmarkToLoad.Length > 0 && checkmarkToLoad[0] == i + 1) || (checkmarkToLoad.Length > 1 && checkmarkToLoad[1] == i + 1);
                        _rewardsDetailed[i].gameObject.SetActive(reward);

                        if (checkmarkToLoad.Length > 0 && checkmarkToLoad[0] == i + 1)
                        {
                            _rewardsDetailed[i].Init(reward1);
                        }

                        // If both milestones point to the same slot, this second Init runs last
                        // and its reward is the one that stays.
                        if (checkmarkToLoad.Length > 1 && checkmarkToLoad[1] == i + 1)
                        {
                            _rewardsDetailed[i].Init(reward2);
                        }
                    }
                }
            }
        }
    }
}
