/*
 * Shows the solo mission chain state for the player's current location: time left, a claim button
 * when milestone rewards are available, and a paid continue option after a failed mission. On open
 * it subscribes to the location and solo clue models, then a coroutine waits until both are set
 * before filling the view. UpdateMissionInfo looks up the mission set for the current location and
 * sets the buttons, while Update counts the displayed time down each frame. Closing cancels an
 * unsolved streak, continuing spends currency through a command, and collecting opens a reward
 * popup that is handed UpdateMissionInfo to refresh this view.
 */
using System.Collections;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Location;
using Pegasus.Model;
using Pegasus.Model.Missions;
using TMPro;
using UnityEngine;

namespace Pegasus.UX.Popup
{
    public class MissionChainPopup : PopupBase
    {
        [SerializeField] private TextMeshProUGUI _missionTimeLeftText;

        [SerializeField] private GameObject _claimButton;
        [SerializeField] private GameObject _purchaseButton;
        [SerializeField] private TextMeshProUGUI _purchasePriceText;

        [SerializeField] private SoloMissionChainProgressBar _soloMissionChainProgressBar;

        [SerializeField] private TextMeshProUGUI _missionNumberText;

        private SoloClueModel _soloClueModel;
        private LocationModel _locationModel;

        /// <summary>
        /// Milliseconds left on the mission set. UpdateMissionInfo sets it from the set, and Update
        /// then counts it down locally rather than reading the set again.
        /// </summary>
        private long _timeLeft;

        public override void OnOpen()
        {
            base.OnOpen();

            // The callbacks only store the models. Nothing here reads them directly; WaitForModels
            // polls until both have been set.
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<LocationModel>(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.LocationModelDynamic, model => _locationModel = model);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<SoloClueModel>(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.SoloClueModelDynamic, (model) => _soloClueModel = model);

            StartCoroutine(WaitForModels());
        }

        private IEnumerator WaitForModels()
        {
            // WaitUntil checks AllModelsLoaded once per frame, so the view fills on the first
            // frame both models are present.
            yield return new WaitUntil(AllModelsLoaded);
            UpdateMissionInfo();
        }

        private bool AllModelsLoaded()
        {
            return _locationModel != null && _soloClueModel != null;
        }

        private SoloClueMissionSet GetMissionSetAtLocation()
        {
            // Looked up fresh on every call. UpdateMissionInfo, OnCloseClicked and
            // OnCollectClicked treat a null result as no mission set at this location.
            return _soloClueModel.GetMissionSetByLocationId(_locationModel.CurrentLocationId, SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier);
        }

        private int GetCompletedMissions(SoloClueMissionSet soloClueMissionSet)
        {
            // The win streak serves as the completed-mission count that OnCollectClicked compares
            // against milestone thresholds.
            return soloClueMissionSet.WinStreak;
        }

        public void UpdateMissionInfo()
        {
            // Guards this public entry point, which the reward popup is given as a callback,
            // against running before both models are loaded.
            if ((_soloClueModel == null) || (_locationModel == null))
            {
                return;
            }

            _soloMissionChainProgressBar.Init(_soloClueModel, _locationModel.CurrentLocationId);

            // Reset before the lookup, so the countdown in Update stops if no set is found.
            _timeLeft = 0;

            SoloClueMissionSet soloClueMissionSet = GetMissionSetAtLocation();

            if (soloClueMissionSet == null)
            {
                // With no mission set at this location the popup closes itself and nothing else is
                // shown.
                OnCloseClicked();
                return;
            }

            _timeLeft = soloClueMissionSet.GetTimeRemaining(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time);

            _missionTimeLeftText.gameObject.SetActive(true);
            _missionTimeLeftText.text = UXHelpers.FormatTime(_timeLeft);

            int missionsRewardsAvailable = soloClueMissionSet.GetNumberRewardAvailable(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier);

            // Claim shows only when at least one reward is available. Purchase starts hidden, and
            // the branch below can swap the two.
            _claimButton.SetActive(missionsRewardsAvailable > 0);
            _purchaseButton.SetActive(false);

            // A failed, unsolved last mission with a positive streak offers a paid continue
            // instead. For example, a streak of 3 after a loss shows the price button and hides
            // claim, even when rewards are available.
            if (soloClueMissionSet.LastMissionFailed && !soloClueMissionSet.LastMissionResultSolved && soloClueMissionSet.WinStreak > 0)
            {
                _claimButton.SetActive(false);
                _purchaseButton.SetActive(true);

                // The continue price is read from the first entry of the content config list.
                Config config = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];

                _purchasePriceText.text = config.LocationChallengeContinuePrice.ToString();
            }
        }

        private void Update()
        {
            if (_timeLeft > 0)
            {
                // Converts frame seconds to milliseconds and clamps at zero. For example, 250 ms
                // left with a 0.3 s frame gives 0 rather than -50, which also stops further
                // updates.
                _timeLeft = System.Math.Max(0, _timeLeft - (long)(Time.deltaTime * 1000));
                _missionTimeLeftText.text = UXHelpers.FormatTime(_timeLeft);
            }
        }

        public void OnCloseClicked()
        {
            // The popup closes first; the streak check after it still uses the stored models.
            SingletonMonoBehaviour<PopupManager>.Instance.Close<MissionChainPopup>();

            SoloClueMissionSet soloClueMissionSet = GetMissionSetAtLocation();

            // Leaving while the last mission is unsolved ends the streak. The mission set is
            // fetched again after the command, so the location characters receive the next mission
            // as it stands after cancelling.
            if (soloClueMissionSet != null && !soloClueMissionSet.LastMissionResultSolved)
            {
                SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new CancelLocationChallengeStreakCommand(soloClueMissionSet, _soloClueModel, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier));
                LocationController.Instance.UpdateLocationCharactersWithUpdatedMission(_soloClueModel.GetMissionSetByLocationId(_locationModel.CurrentLocationId, SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier).NextMission);
            }
        }

        public void OnContinueStreakClicked()
        {
            SoloClueMissionSet soloClueMissionSet = GetMissionSetAtLocation();

            // Continuing applies only while the last result is unsolved and the configured price
            // is affordable. Otherwise the click does nothing and the popup stays open.
            if (!soloClueMissionSet.LastMissionResultSolved)
            {
                Config config = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];

                if (SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.CanAfford(config.LocationChallengeCurrencyType, config.LocationChallengeContinuePrice, SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time))
                {
                    SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new ContinueLocationChallengeStreakCommand(soloClueMissionSet, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier));
                    SingletonMonoBehaviour<PopupManager>.Instance.Close<MissionChainPopup>();
                }
            }
        }

        public void OnCollectClicked()
        {
            if ((_soloClueModel == null) || (_locationModel == null))
            {
                return;
            }

            SoloClueMissionSet soloClueMissionSet = GetMissionSetAtLocation();

            if (soloClueMissionSet == null)
            {
                return;
            }

            int completedMissions = GetCompletedMissions(soloClueMissionSet);

            RewardEntry rewardEntryToClaim = null;

            RewardEntry rewardEntryMilestone1 =
                SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetRewardEntryById(soloClueMissionSet.Ms1RewardEntryId);

            RewardEntry rewardEntryMilestone2 =
                SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetRewardEntryById(soloClueMissionSet.Ms2RewardEntryId);

            // Milestone 2 is checked before milestone 1, so when both qualify the lower milestone
            // overwrites the choice and is claimed first. For example, thresholds [3, 6] with a
            // streak of 6 and neither reward consumed claims milestone 1; the next collect claims
            // milestone 2.
            if (completedMissions >= soloClueMissionSet.MilestoneRewardPoints[1] &&
                rewardEntryMilestone2 != null && !rewardEntryMilestone2.IsConsumed)
            {
                rewardEntryToClaim = rewardEntryMilestone2;
            }
            if (completedMissions >= soloClueMissionSet.MilestoneRewardPoints[0] &&
                rewardEntryMilestone1 != null && !rewardEntryMilestone1.IsConsumed)
            {
                rewardEntryToClaim = rewardEntryMilestone1;
            }

            if (rewardEntryToClaim != null)
            {
                // Opens the reward popup on top of this one and passes UpdateMissionInfo to its
                // Init, so the reward popup can refresh this view.
                SingletonMonoBehaviour<PopupManager>.Instance.Open<RewardPopup>(PopupManager.OpenFlags.Additive, popup =>
                {
                    popup.Init(rewardEntryToClaim, UpdateMissionInfo);
                });
            }
        }
    }
}
