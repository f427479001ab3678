/*
 * Drives one card for a timed mission. The card shows a button for whichever of four states the
 * mission is in: not started and not expired (start), running with time left (speed-up), finished
 * but not collected (collect), or not started and expired (refresh). Init stores the models and
 * draws the card once. OnClick tests the same conditions as UpdateVisuals and sends the matching
 * command, then redraws. Update runs every frame to refresh the countdown, speed-up cost and
 * expiry text. It calls UpdateVisuals again only when _missionState no longer matches the state
 * that now holds.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Assertions;
using Pegasus.Model;
using Pegasus.Model.Missions;
using Pegasus.Model.Character;
using QuareTor.Sdk.Core;
using Pegasus.Utils;
using System;
using QuareTor.Sdk.UX.Popup;
using System.Collections.Generic;

namespace Pegasus.UX.Popup
{
    public class TimedMissionItem : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _timedMissionItemName = null;
        [SerializeField] private TextMeshProUGUI _timedMissionTime = null;
        [SerializeField] private TextMeshProUGUI _timedMissionTeam = null;
        [SerializeField] private TextMeshProUGUI _timedMissionExpireTime = null;
        [SerializeField] private GameObject _timedMissionExpireIcon = null;
        [SerializeField] private TextMeshProUGUI _timedMissionTargetName = null;
        [SerializeField] private TextMeshProUGUI _timedMissionTargetLevel = null;
        [SerializeField] private GameObject[] _timedMissionTargetRarity = null;
        [SerializeField] private TextMeshProUGUI _timedMissionButtonText = null;
        [SerializeField] private Button _timedMissionButton = null;
        [SerializeField] private TextMeshProUGUI _timedMissionUnlocks = null;
        [SerializeField] private TextMeshProUGUI _speedupCost = null;
        [SerializeField] private TextMeshProUGUI _speedupCurrency = null;
        [SerializeField] private Color _canAffordText = default;
        [SerializeField] private Color _cantAffordText = default;
        [SerializeField] private GameObject _rewardPrefab = null;
        [SerializeField] private GameObject _rewardContainer = null;
        private TimedMissionProgress _timedMissionProgress = null;
        private TimedMissionModel _timedMissionModel = null;
        private CharacterInventoryModel _characterInventory = null;
        private Model.Config _config = null;
        /// <summary>
        /// Holds 0 until UpdateVisuals first matches a state, then 1 to 4 for start, speed-up,
        /// collect and refresh. Update compares against it so that a full redraw happens once per
        /// state change rather than every frame.
        /// </summary>
        private int _missionState = 0;
        /// <summary>
        /// Called after a collect or a refresh; it may be null, as the list popup passes none.
        /// </summary>
        private Action _updateMapVisuals;

        public void Init(TimedMissionProgress timedMissionProgress, CharacterInventoryModel characterInventory, TimedMissionModel timedMissionModel, Action updateMapVisuals = null)
        {
            // Takes the first entry of the config list. The rush cost type, base and per-minute
            // cost, and the expiry notification threshold all come from it.
            _config = GameManager.Instance.Pipeline.ContentManager.GetContent<Model.ConfigList>("BinaryGed/ConfigList")[0];
            _timedMissionProgress = timedMissionProgress;
            _timedMissionModel = timedMissionModel;
            _characterInventory = characterInventory;
            _updateMapVisuals = updateMapVisuals;
            UpdateVisuals();
        }

        public void OnClick()
        {
            // Each branch disables the button before acting. The UpdateVisuals call at the end
            // sets it interactable again for whichever state now applies.
            if (_timedMissionProgress.IsStarted == false && !_timedMissionProgress.IsExpired(GameManager.Instance.Pipeline.Time))
            {
                _timedMissionButton.interactable = false;
            }
            else if (_timedMissionProgress.IsStarted && _timedMissionProgress.TimeRemaining(GameManager.Instance.Pipeline.Time) > 0 && !_timedMissionProgress.IsCompleted)
            {
                _timedMissionButton.interactable = false;
                // The cost is recomputed from the current time at the moment of the click. If the
                // player cannot afford it, no command is sent and the card is only redrawn.
                int _speedUpCost = _timedMissionProgress.GetSpeedupCost(GameManager.Instance.Pipeline.Time, _config.TimedMissionRushBaseCost, _config.TimedMissionRushMinuteCost);
                if (GameManager.Instance.PegasusModel.Cashier.CanAfford(_config.TimedMissionRushCostType, _speedUpCost))
                    GameManager.Instance.Pipeline.ExecuteCommand(new SpeedUpTimedMissionCommand(_timedMissionProgress.RefId, _timedMissionModel, GameManager.Instance.PegasusModel.Cashier));
            }
            else if (_timedMissionProgress.IsStarted && (_timedMissionProgress.TimeRemaining(GameManager.Instance.Pipeline.Time) == 0 || _timedMissionProgress.IsCompleted) && !_timedMissionProgress.IsCollected)
            {
                _timedMissionButton.interactable = false;
                // The collect command runs first; a follow-up underfire mission is created only
                // when the escalation type is Underfire and not yet resolved.
                GameManager.Instance.Pipeline.ExecuteCommand(new CollectTimedMissionCommand(_timedMissionProgress.RefId, _timedMissionModel, _characterInventory, GameManager.Instance.PegasusModel.Cashier, GameManager.Instance.PegasusModel.Player));
                if (_timedMissionProgress.EscalationType == TimedMissionProgress.EscalationTypes.Underfire && !_timedMissionProgress.EscalationResolved)
                    GameManager.Instance.Pipeline.ExecuteCommand(new CreateUnderfireMissionCommand(GameManager.Instance.PegasusModel.Player, _timedMissionProgress, GameManager.Instance.PegasusModel.Cashier, _characterInventory));
                // The base reward is always listed, and each bonus is added when TeamPower reaches
                // its target. For example, TeamPower 120 with targets 100 and 150 lists the base
                // and low bonus only.
                List<RewardEntry> entryList = new List<RewardEntry>();
                entryList.Add(GameManager.Instance.PegasusModel.Cashier.GetRewardEntryById(_timedMissionProgress.RewardEntryId));
                if (_timedMissionProgress.TeamPower >= _timedMissionProgress.LowBonusTarget)
                {
                    entryList.Add(GameManager.Instance.PegasusModel.Cashier.GetRewardEntryById(_timedMissionProgress.RewardEntryIdLowBonus));
                }
                if (_timedMissionProgress.TeamPower >= _timedMissionProgress.HighBonusTarget)
                {
                    entryList.Add(GameManager.Instance.PegasusModel.Cashier.GetRewardEntryById(_timedMissionProgress.RewardEntryIdHighBonus));
                }
                // Opened as an additive popup, so the card stays behind it.
                ShowRewards(entryList);
                _updateMapVisuals?.Invoke();
            }
            else if (_timedMissionProgress.IsStarted == false && _timedMissionProgress.IsExpired(GameManager.Instance.Pipeline.Time))
            {
                _timedMissionButton.interactable = false;
                GameManager.Instance.Pipeline.ExecuteCommand(new RefreshTimedMissionCommand(_timedMissionProgress.RefId, _timedMissionModel, GameManager.Instance.PegasusModel.Cashier));
                _updateMapVisuals?.Invoke();
            }
            UpdateVisuals();
        }

        private void ShowRewards(List<RewardEntry> rewardEntry)
        {
            PopupManager.Instance.Open<RewardPopup>(PopupManager.OpenFlags.Additive, obj => {
                // Passes the collected entries and null as the second argument.
                obj.Init(rewardEntry, null);
            });
        }

        /// <summary>
        /// Redraws the static texts, the rarity markers and the state button. It also resets the
        /// time, expiry and speed-up texts, which Update fills again on the following frames.
        /// </summary>
        public void UpdateVisuals()
        {
            _timedMissionItemName.text = Localization.Instance.GetTimedMissionName(_timedMissionProgress.MissionId);
            _timedMissionTeam.text = Localization.Instance.GetText("LOC_UI_MISSION_TIMED_TEAM{size}", _timedMissionProgress.MissionData.CharacterAmount);
            _timedMissionTargetName.text = Localization.Instance.GetCharacterName(CharacterHelpers.GetCharacterVisualId(_timedMissionProgress.MissionTartgetId));
            _timedMissionTargetLevel.text = string.Empty;
            // Activates the first RarityMin markers; for example, RarityMin 3 with five markers
            // shows markers 0 to 2.
            for (int i = 0; i < _timedMissionTargetRarity.Length; i++)
            {
                _timedMissionTargetRarity[i].SetActive((i < _timedMissionProgress.MissionData.RarityMin));
            }
            // If none of the four conditions holds, such as after collection, both _missionState
            // and the button keep their previous values.
            if (_timedMissionProgress.IsStarted == false && !_timedMissionProgress.IsExpired(GameManager.Instance.Pipeline.Time))
            {
                _missionState = 1;
                _timedMissionButton.interactable = true;
                _timedMissionButtonText.text = Localization.Instance.GetText("LOC_UI_MISSION_TIMED_START");
            }
            else if (_timedMissionProgress.IsStarted && _timedMissionProgress.TimeRemaining(GameManager.Instance.Pipeline.Time) > 0 && !_timedMissionProgress.IsCompleted)
            {
                _missionState = 2;
                _timedMissionButton.interactable = true;
                _timedMissionButtonText.text = Localization.Instance.GetText("LOC_UI_MISSION_TIMED_SPEEDUP");
            }
            else if (_timedMissionProgress.IsStarted && (_timedMissionProgress.TimeRemaining(GameManager.Instance.Pipeline.Time) == 0 || _timedMissionProgress.IsCompleted) && !_timedMissionProgress.IsCollected)
            {
                _missionState = 3;
                _timedMissionButton.interactable = true;
                _timedMissionButtonText.text = Localization.Instance.GetText("LOC_UI_MISSION_TIMED_COLLECT");
            }
            else if (_timedMissionProgress.IsStarted == false && _timedMissionProgress.IsExpired(GameManager.Instance.Pipeline.Time))
            {
                _missionState = 4;
                _timedMissionButton.interactable = true;
                _timedMissionButtonText.text = Localization.Instance.GetText("LOC_UI_MISSION_TIMED_REFRESH");
            }

            // Shows the full duration; while the mission is running, Update replaces it with the
            // time left.
            _timedMissionTime.text = UXHelpers.FormatTime(_timedMissionProgress.Duration);
            _timedMissionExpireTime.text = string.Empty;
            _speedupCurrency.text = string.Empty;
            _speedupCost.text = string.Empty;
            _timedMissionUnlocks.gameObject.SetActive(false);
        }

        public void Update()
        {
            // Running with time left: the countdown and cost change every frame, because the
            // speed-up cost depends on the remaining time.
            if (_timedMissionProgress != null && _timedMissionProgress.IsStarted && _timedMissionProgress.TimeRemaining(GameManager.Instance.Pipeline.Time) > 0)
            {
                _timedMissionTime.text = UXHelpers.FormatTime(_timedMissionProgress.TimeRemaining(GameManager.Instance.Pipeline.Time));
                _speedupCurrency.text = Localization.Instance.GetCurrencyName(_config.TimedMissionRushCostType.ToString());
                int _speedUpCost = _timedMissionProgress.GetSpeedupCost(GameManager.Instance.Pipeline.Time, _config.TimedMissionRushBaseCost, _config.TimedMissionRushMinuteCost);
                _speedupCost.text = _speedUpCost.ToString();
                // Affordability sets the cost colour and the button state, overriding the
                // interactable flag that UpdateVisuals set.
                if (GameManager.Instance.PegasusModel.Cashier.CanAfford(_config.TimedMissionRushCostType, _speedUpCost))
                {
                    _speedupCost.color = _canAffordText;
                    _timedMissionButton.interactable = true;
                }
                else
                {
                    _speedupCost.color = _cantAffordText;
                    _timedMissionButton.interactable = false;
                }
                // On entering the running state, for example right after starting, the card
                // redraws once. That redraw clears the speed-up texts written above, and they are
                // filled again next frame.
                if (_missionState != 2)
                {
                    UpdateVisuals();
                }
            }
            else if (_timedMissionProgress != null && _timedMissionProgress.IsStarted && (_timedMissionProgress.TimeRemaining(GameManager.Instance.Pipeline.Time) == 0 || _timedMissionProgress.IsCompleted) && !_timedMissionProgress.IsCollected)
            {
                _timedMissionButton.interactable = true;
                _timedMissionTime.text = Localization.Instance.GetText("LOC_UI_TIMED_MISSION_COMPLETED");
                _speedupCurrency.text = string.Empty;
                _speedupCost.text = string.Empty;
                if (_missionState != 3)
                {
                    UpdateVisuals();
                }
            }
            else if (_timedMissionProgress != null && _timedMissionProgress.IsStarted == false && _timedMissionProgress.ExpireTimeRemaining(GameManager.Instance.Pipeline.Time) < _config.TimedMissionExpirationNotification * 1000 && !_timedMissionProgress.IsExpired(GameManager.Instance.Pipeline.Time))
            {
                _timedMissionExpireTime.text = Localization.Instance.GetText("LOC_UI_MISSION_TIMED_EXPIRE{time}", UXHelpers.FormatTime(_timedMissionProgress.ExpireTimeRemaining(GameManager.Instance.Pipeline.Time)));
            }
            else if (_timedMissionProgress.IsStarted == false && _timedMissionProgress.IsExpired(GameManager.Instance.Pipeline.Time))
            {
                _timedMissionExpireTime.text = Localization.Instance.GetText("LOC_UI_MISSION_TIMED_EXPIRED");
                if (_missionState != 4)
                {
                    UpdateVisuals();
                }
            }
        }

        public void OnDestroy()
        {
            // Destroys every child of the reward container when the card itself is destroyed.
            foreach (Transform child in _rewardContainer.transform)
            {
                Destroy(child.gameObject);
            }
        }
    }
}
