/*
 * Shows a map popup in one of three modes: a timed-mission area of interest, a regular location,
 * or a case target. Each Init method first calls Clear, which hides every section and destroys
 * spawned children, and then fills and activates one section. For timed missions, the button
 * handler picks start, speed-up, claim or refresh from the mission's progress state and runs
 * pipeline commands. It then rebuilds the popup through UpdateVisuals, which replays
 * InitAreaOfInterest from the stored fields. Update refreshes the countdown, speed-up cost and
 * claim state every frame, and claiming rewards may hand control to the map popup's escalation
 * flow.
 */
using System.Collections;
using System.Collections.Generic;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Model;
using Pegasus.Model.Missions;
using Pegasus.Model.Character;
using Pegasus.UX;
using Pegasus.UX.CharacterRoster;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Pegasus.Utils;

namespace Pegasus.UX.Popup
{
    /// <summary>
    /// Only one header section is meant to be visible at a time, because every Init path starts
    /// with Clear and then activates its own container.
    /// </summary>
    public class MapInfoPopup : PopupBase
    {
        [SerializeField] private GameObject _timedMissionItemPrefab;
        [SerializeField] private Transform _timedMissionItemRoot;
        /// <summary>
        /// Container for location info items; Clear destroys its children and InitLocation
        /// reactivates it.
        /// </summary>
        [SerializeField] private Transform _locationInfoRoot;
        [SerializeField] private GameObject _locationInfoPrefab;

        /// <summary>
        /// The title is overwritten by every Init method, so it always reflects the last mode
        /// shown.
        /// </summary>
        [Header("Common")]
        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private GameObject _rewardPrefab;
        /// <summary>
        /// Instantiated once per timed-mission participant and must carry a CharacterRosterItem
        /// component, which is fetched right after instantiation.
        /// </summary>
        [SerializeField] private GameObject _characterPrefab;
        
        /// <summary>
        /// Shown only while the timed mission has not been started.
        /// </summary>
        [Header("TimedMissionAvailable")]
        [SerializeField] GameObject _timedMissionAvailable;
        [SerializeField] TextMeshProUGUI _timedMissionAvailableTime;
        [SerializeField] RewardItemHelper _timedMissionAvailableRewardsHolder;
        [SerializeField] Button _timedMissionAvailableButton;

        /// <summary>
        /// Shown once the timed mission is started, covering both the running and the finished
        /// states.
        /// </summary>
        [Header("TimedMissionInProgress")]
        [SerializeField] GameObject _timedMissionInProgress;
        [SerializeField] TextMeshProUGUI _timedMissionTime;
        [SerializeField] RewardItemHelper _timedMissionRewardsHolder;
        /// <summary>
        /// Receives the same reward list as the in-progress holder, and it plays the claim
        /// animation in ShowRewards.
        /// </summary>
        [SerializeField] RewardItemHelper _timedMissionFinishedRewardsHolder;
        [SerializeField] Transform _timedMissionCharactersHolder;
        [SerializeField] Button _timedMissionButton;
        [SerializeField] Button _timedMissionClaimButton;
        [SerializeField] TextMeshProUGUI _speedupCost;
        /// <summary>
        /// Colours for the speed-up cost text, swapped each frame in Update according to whether
        /// the player can afford the cost.
        /// </summary>
        [SerializeField] private Color _canAffordText;
        [SerializeField] private Color _cantAffordText;
        /// <summary>
        /// These two panels are toggled as opposites, driven by whether the remaining time is at
        /// most zero.
        /// </summary>
        [SerializeField] GameObject _timedMissionNotFinished;
        [SerializeField] GameObject _timedMissionFinished;

        [Header("Regular Location")]
        [SerializeField] GameObject _regularLocation;
        [SerializeField] TextMeshProUGUI _buttonText;
        [SerializeField] TextMeshProUGUI _enemyLevelText;
        
        [SerializeField] Button _travelButton;
        /// <summary>
        /// Initialised asynchronously once the solo clue model has loaded.
        /// </summary>
        [SerializeField] SoloMissionChainProgressBar _locationChallengeBar;
        [SerializeField] private Image _locationMoodImage;

        [Header("Daily training")]
        [SerializeField] GameObject _dailyTraining;
        [SerializeField] GameObject _dailyTrainingButton;

        [Header("Case Target")]
        [SerializeField] GameObject _caseTargetContainer;
        [SerializeField] Image _caseTargetIcon;
        [SerializeField] TextMeshProUGUI _caseTargetName;
        [SerializeField] TextMeshProUGUI _caseTargetDescription;
        [SerializeField] RewardItemHelper _caseTargetRewardsHolder;

        /// <summary>
        /// Resolves participant ids to roster items, and is passed into the collect and Underfire
        /// commands.
        /// </summary>
        private Pegasus.Model.Character.CharacterInventoryModel _characterInventory;
        /// <summary>
        /// Map refresh delegate, called without a null check after a refresh, after non-Underfire
        /// rewards and in HandleEscalation, so InitAreaOfInterest needs a non-null value here.
        /// </summary>
        private System.Action _updateMapVisuals;
        
        /// <summary>
        /// Null until InitAreaOfInterest runs; Update checks for null, so the location and case
        /// modes never run the countdown logic.
        /// </summary>
        private TimedMissionProgress _timedMissionProgress;
        private TimedMissionModel _timedMissionModel;

        /// <summary>
        /// Assigned only in InitAreaOfInterest before _timedMissionProgress is set, so any code
        /// that needs a non-null mission can also read the rush costs here.
        /// </summary>
        private Config _config;
        /// <summary>
        /// Replaced by each Init method; invoked by the close button and after a non-Underfire
        /// claim.
        /// </summary>
        UnityEngine.Events.UnityAction _closedCallback;

        /// <summary>
        /// Used to start observing the shared mission and to show the escalation after an Underfire
        /// claim.
        /// </summary>
        MapPopup _mapPopup;

        /// <summary>
        /// HandleEscalation polls this every frame and proceeds only once it is non-null.
        /// </summary>
        private UnderfireMissionSharedModel _underfireMission;

        /// <summary>
        /// Builds the timed-mission view. A mission that has not started lists its base, low-bonus
        /// and high-bonus rewards. A started mission lists the base reward plus each bonus whose
        /// target the team power reaches: with TeamPower 120, LowBonusTarget 100 and
        /// HighBonusTarget 150, it shows base and low only.
        /// </summary>
        public void InitAreaOfInterest(long refId, TimedMissionProgress timedMissionProgress, CharacterInventoryModel characterInventory, TimedMissionModel timedMissionModel, UnityEngine.Events.UnityAction travelButtonCallback, System.Action updateMapVisuals, UnityEngine.Events.UnityAction popupClosedCallback, MapPopup mapPopup)
        {
            _mapPopup = mapPopup;
            // Takes the first entry of the ConfigList content, which supplies the rush cost
            // settings.
            _config = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];

            // Clear must run before anything is populated, otherwise repeated calls from
            // UpdateVisuals would stack duplicate participant icons and reward items.
            Clear();
            _title.text = "Area of Interest: " + refId;

            _timedMissionProgress = timedMissionProgress;
            _timedMissionModel = timedMissionModel;
            _characterInventory = characterInventory;
            _updateMapVisuals = updateMapVisuals;
            _closedCallback = popupClosedCallback;

            // Chooses between the available and in-progress layouts; the Update loop only drives
            // the in-progress one.
            if (!timedMissionProgress.IsStarted)
            {
                _timedMissionAvailable.SetActive(true);
                _timedMissionAvailableTime.text = UXHelpers.FormatTime(_timedMissionProgress.Duration);

                // Before start, all three reward entries are concatenated in base, low, high
                // order, regardless of team power.
                var rewardItems = new List<Model.RewardItem>();
                var rewardEntry = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetRewardEntryById(_timedMissionProgress.RewardEntryId);
                foreach (Model.RewardItem r in rewardEntry.RewardItems)
                {
                    rewardItems.Add(r);
                }

                rewardEntry = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetRewardEntryById(_timedMissionProgress.RewardEntryIdLowBonus);
                foreach (Model.RewardItem r in rewardEntry.RewardItems)
                {
                    rewardItems.Add(r);
                }

                rewardEntry = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetRewardEntryById(_timedMissionProgress.RewardEntryIdHighBonus);
                foreach (Model.RewardItem r in rewardEntry.RewardItems)
                {
                    rewardItems.Add(r);
                }

                _timedMissionAvailableRewardsHolder.SetRewards(rewardItems, false);

                _timedMissionAvailableButton.interactable = true;
            }
            else
            {
                _timedMissionInProgress.SetActive(true);
                // Starts with HH:MM text; Update switches to UXHelpers.FormatTime once less than a
                // minute remains.
                _timedMissionTime.text = FormatTimeToHHMM(_timedMissionProgress.TimeRemaining(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time));

                var rewardItems = new List<Model.RewardItem>();
                var rewardEntry = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetRewardEntryById(_timedMissionProgress.RewardEntryId);
                foreach (Model.RewardItem r in rewardEntry.RewardItems)
                {
                    rewardItems.Add(r);
                }

                // Both bonus checks use >=, so a team power exactly equal to a target earns that
                // bonus.
                if (_timedMissionProgress.TeamPower >= _timedMissionProgress.LowBonusTarget)
                {
                    rewardEntry = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetRewardEntryById(_timedMissionProgress.RewardEntryIdLowBonus);
                    foreach (Model.RewardItem r in rewardEntry.RewardItems)
                    {
                        rewardItems.Add(r);
                    }
                }

                if (_timedMissionProgress.TeamPower >= _timedMissionProgress.HighBonusTarget)
                {
                    rewardEntry = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetRewardEntryById(_timedMissionProgress.RewardEntryIdHighBonus);
                    foreach (Model.RewardItem r in rewardEntry.RewardItems)
                    {
                        rewardItems.Add(r);
                    }
                }

                _timedMissionRewardsHolder.SetRewards(rewardItems, false);
                // The finished holder gets the same list, so the claim animation shows exactly the
                // items earned.
                _timedMissionFinishedRewardsHolder.SetRewards(rewardItems, false);

                // Participants holds character ids; each is looked up in the inventory and shown
                // as a roster item.
                for (int i = 0; i < _timedMissionProgress.Participants.Count; i++)
                {
                    long characterId = _timedMissionProgress.Participants[i];
                    GameObject characterGO = Instantiate(_characterPrefab);
                    var character = characterGO.GetComponent<CharacterRosterItem>();
                    character.Init(_characterInventory.GetItemByModelRef(characterId), null, null, false, true);
                    // Passing false keeps the item's local layout values relative to the holder
                    // rather than preserving its world position.
                    characterGO.transform.SetParent(_timedMissionCharactersHolder, false);
                }

                // Uses <= 0 so that an overshoot past the end time still counts as finished.
                var isMissionFinished = _timedMissionProgress.TimeRemaining(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time) <= 0;
                _timedMissionNotFinished.SetActive(!isMissionFinished);
                _timedMissionClaimButton.interactable = isMissionFinished;
                _timedMissionFinished.SetActive(isMissionFinished);
            }
        }

        /// <summary>
        /// Rebuilds the timed-mission view from stored state, passing a null travel callback and
        /// the saved map-refresh, closed and map popup references.
        /// </summary>
        public void UpdateVisuals()
        {
            InitAreaOfInterest(_timedMissionProgress.RefId, _timedMissionProgress, _characterInventory, _timedMissionModel, null, _updateMapVisuals, _closedCallback, _mapPopup);
        }

        /// <summary>
        /// Builds the regular location view: the localized name, the mood image and the difficulty
        /// text, which arrives once the solo clue model loads. It also wires the travel button,
        /// which is hidden for Gauntlet locations.
        /// </summary>
        public void InitLocation(string locationId, MapLocationType locationTypeId, bool hasClue, bool hasEvidence, bool hasDailyDungeon, bool hasCampaignMission, UnityEngine.Events.UnityAction travelButtonCallback, UnityEngine.Events.UnityAction popupClosedCallback)
        {
            Clear();
            _closedCallback = popupClosedCallback;
            _regularLocation.SetActive(true);
            _title.text = Localization.Instance.GetMapLocationName(locationId);

            // The callback runs when the model is available, so the challenge bar and level text
            // may fill in after this method returns.
            GameManager.Instance.SubscribeToModelLoading(GameManager.Instance.PegasusModel.SoloClueModelDynamic, (SoloClueModel model) => {
                _locationChallengeBar.Init(model, locationId);

                foreach (var mSet in model.MissionSets)
                {
                    // If several mission sets share this location, the last match wins; with no
                    // match, the level text keeps whatever it held before.
                    if (mSet.MapLocationId == locationId)
                    {
                        // The range is formatted from the first two difficulty values, so [3, 7]
                        // becomes "3-7".
                        _enemyLevelText.text = $"{mSet.DisplayedDifficulty[0]}-{(mSet.DisplayedDifficulty[1])}";
                    }
                }
            });

            // Loads the location image asynchronously into the mood image.
            MapLocationIconHolder.AsyncSetLocationImage(_locationMoodImage, locationId);

            // Rewires the travel button before its analytics id is set, which is built from this
            // popup's object name and the location id.
            InitButtons(travelButtonCallback);
            ((ButtonAnalytics)_travelButton).AnalyticsId = $"{base.gameObject.name}_{locationId}";

            // Gauntlet locations hide the travel button; every other type shows it.
            if (locationTypeId == MapLocationType.Gauntlet)
            {
                _travelButton.gameObject.SetActive(false);
            }
            else
            {
                _travelButton.gameObject.SetActive(true);
            }

            _locationInfoRoot.gameObject.SetActive(true);
        }

        /// <summary>
        /// Builds the case-target view from the current case of the container and the current
        /// target of that case.
        /// </summary>
        public void InitCaseTarget(Pegasus.Model.Missions.CaseContainerModel caseContainerModel, UnityEngine.Events.UnityAction popupClosedCallback)
        {
            Clear();
            _closedCallback = popupClosedCallback;
            _title.text = Localization.Instance.GetText("LOC_LOCATION_CHARACTER_POPUP_CASE_TITLE");

            // Both the case and its target are resolved through the pipeline's ContentManager.
            var caseModel = caseContainerModel.GetCurrentCase(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);

            var target = caseModel.GetCurrentTarget(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);
            // When there is no target, the icon and name are left untouched, but the rewards and
            // container are still shown.
            if (target != null)
            {
                var caseCharacterVisualId = CharacterHelpers.GetCharacterVisualId(target);
                CharacterRosterIconHolder.AsyncSetIcon(_caseTargetIcon, caseCharacterVisualId);
                _caseTargetName.text = Localization.Instance.GetCharacterName(CharacterHelpers.GetCharacterVisualId(target));
            }

            var rewards = caseModel.GetRewardItems();
            _caseTargetRewardsHolder.SetRewards(rewards, false);

            _caseTargetContainer.SetActive(true);
        }

        /// <summary>
        /// Clears listeners first so repeated InitLocation calls don't stack handlers; the caller's
        /// callback runs before the close handler.
        /// </summary>
        private void InitButtons(UnityEngine.Events.UnityAction travelButtonCallback)
        {
            _travelButton.onClick.RemoveAllListeners();
            _travelButton.onClick.AddListener(travelButtonCallback);
            _travelButton.onClick.AddListener(OnButtonCloseClick);
        }

        /// <summary>
        /// Instantiates a location info item under _locationInfoRoot, resetting its local position
        /// and scale because it is parented with world position kept.
        /// </summary>
        private void AddLocationItem(string text, Sprite image)
        {
            GameObject itemGO = Instantiate(_locationInfoPrefab);
            itemGO.transform.SetParent(_locationInfoRoot, true);
            itemGO.transform.localPosition = Vector3.zero;
            itemGO.transform.localScale = Vector3.one;
            // Init receives the text and a null second argument.
            itemGO.GetComponent<ListItemWithIcon>().Init(text, null);
        }

        /// <summary>
        /// Runs the stored closed callback, if any, before asking the PopupManager to close this
        /// popup.
        /// </summary>
        public void OnButtonCloseClick()
        {
            if (_closedCallback != null)
            {
                _closedCallback();
            }
            SingletonMonoBehaviour<PopupManager>.Instance.Close<MapInfoPopup>();
        }

        /// <summary>
        /// Opens the daily dungeon list on top of this popup, initialised with null.
        /// </summary>
        public void OnButtonDailyTrainingClick()
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Open<DailyDungeonListPopup>(PopupManager.OpenFlags.Additive, (popup) => popup.Init(null));
        }

        /// <summary>
        /// Handles the single timed-mission button, checking its branches in order. A mission that
        /// is not started and not expired opens team selection. A started mission with time left
        /// that is not completed gets a speed-up. A started mission at zero time or completed gets
        /// its rewards claimed. A mission that is not started but expired falls through to the
        /// refresh at the end.
        /// </summary>
        public void OnTimedMissionButtonClick()
        {
            // start
            if (!_timedMissionProgress.IsStarted && !_timedMissionProgress.IsExpired(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time))
            {
                // Disabled here to block repeat clicks; Update re-enables it only while the
                // mission is started and not completed.
                _timedMissionButton.interactable = false;
                SingletonMonoBehaviour<PopupManager>.Instance.Open<TeamSelectionPopup3D>(PopupManager.OpenFlags.Additive,
                (TeamSelectionPopup3D a) =>
                {
                    a.Init(_timedMissionProgress, this);
                });
                // The popup refreshes immediately after team selection opens, and
                // TeamSelectionPopup3D receives this popup so it can report back.
                UpdateVisuals();
                return;
            }
            // speed up
            else if (_timedMissionProgress.IsStarted && _timedMissionProgress.TimeRemaining(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time) > 0 && !_timedMissionProgress.IsCompleted)
            {
                _timedMissionButton.interactable = false;
                // The cost depends on the current time plus the rush base and per-minute costs
                // from config.
                int cost = _timedMissionProgress.GetSpeedupCost(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time, _config.TimedMissionRushBaseCost, _config.TimedMissionRushMinuteCost);
                // If the player cannot afford the speed-up, no command runs, but the view is still
                // rebuilt.
                if (SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.CanAfford(_config.TimedMissionRushCostType, cost, 0))
                {
                    SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new SpeedUpTimedMissionCommand(
                        _timedMissionProgress.RefId,
                        _timedMissionModel,
                        SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier
                        ));
                }

                UpdateVisuals();
                return;
            }

            // claim
            else if (_timedMissionProgress.IsStarted && (_timedMissionProgress.TimeRemaining(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time) == 0 || _timedMissionProgress.IsCompleted))
            {
                // IsCollected guards against claiming the same mission twice.
                if (!_timedMissionProgress.IsCollected)
                {
                    _timedMissionButton.interactable = false;
                    _timedMissionClaimButton.interactable = false;
                    SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new CollectTimedMissionCommand(
                        _timedMissionProgress.RefId,
                        _timedMissionModel,
                        _characterInventory,
                        SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier,
                        SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player
                        ));

                    // An unresolved Underfire escalation starts shared-mission observation and
                    // creates the Underfire mission. It also removes the close handler from the
                    // travel button, so the popup stays open for the escalation.
                    if (_timedMissionProgress.EscalationType == TimedMissionProgress.EscalationTypes.Underfire && !_timedMissionProgress.EscalationResolved)
                    {
                        _mapPopup.StartObservingSharedMission();
                        SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new CreateUnderfireMissionCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player,
                            _timedMissionProgress,
                            SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier,
                            _characterInventory
                            ));
                        _travelButton.onClick.RemoveListener(OnButtonCloseClick);
                    }

                    // Rebuilds the earned entries with the same inclusive thresholds used for the
                    // in-progress display.
                    var rewards = new List<RewardEntry>();
                    rewards.Add(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetRewardEntryById(_timedMissionProgress.RewardEntryId));
                    if (_timedMissionProgress.TeamPower >= _timedMissionProgress.LowBonusTarget)
                    {
                        rewards.Add(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetRewardEntryById(_timedMissionProgress.RewardEntryIdLowBonus));
                    }

                    if (_timedMissionProgress.TeamPower >= _timedMissionProgress.HighBonusTarget)
                    {
                        rewards.Add(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetRewardEntryById(_timedMissionProgress.RewardEntryIdHighBonus));
                    }

                    ShowRewards(rewards);
                    return;
                }
            }

            // Reached only when no branch above returned, for example a mission that has not
            // started and has expired.
            if (!_timedMissionProgress.IsStarted)
            {
                if (_timedMissionProgress.IsExpired(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time))
                {
                    _timedMissionButton.interactable = false;
                    // The refresh command runs before both the map and this popup are redrawn, so
                    // both reflect the refreshed mission.
                    SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new RefreshTimedMissionCommand(_timedMissionProgress.RefId, _timedMissionModel, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier));
                    _updateMapVisuals();
                    UpdateVisuals();
                }
            }
        }

        /// <summary>
        /// Consumes every earned reward entry by id, then plays the claim animation and finishes
        /// the flow in its completion handler.
        /// </summary>
        void ShowRewards(List<RewardEntry> rewardEntry)
        {
            for (int i = 0; i < rewardEntry.Count; i++)
            {
                SingletonMonoBehaviour<GameManager>.Instance.ConsumeReward(rewardEntry[i].Id);
            }

            _timedMissionFinishedRewardsHolder.ShowClaimAnimation(() =>
            {
                RewardsCollected();
                SingletonMonoBehaviour<PopupManager>.Instance.Close<MapInfoPopup>();
                // For Underfire missions the closed callback is skipped here; RewardsCollected has
                // already handed control to the map popup's escalation.
                if (_timedMissionProgress.EscalationType != TimedMissionProgress.EscalationTypes.Underfire)
                {
                    if (_closedCallback != null)
                    {
                        _closedCallback();
                    }
                }
            });
        }

        /// <summary>
        /// After a claim, Underfire missions show the escalation through the map popup, while all
        /// others refresh the map and rebuild this view.
        /// </summary>
        void RewardsCollected()
        {
            if (_timedMissionProgress.EscalationType == TimedMissionProgress.EscalationTypes.Underfire)
            {
                _mapPopup.ShowEscalation();
            }
            else
            {
                _updateMapVisuals();
                UpdateVisuals();
            }
        }

        /// <summary>
        /// Coroutine that yields one frame at a time until an Underfire mission is set. It then
        /// closes this popup, refreshes the map and opens UnderfireMissionPopup with the stored
        /// closed callback.
        /// </summary>
        IEnumerator HandleEscalation()
        {
            while (_underfireMission == null)
            {
                yield return null;
            }
            SingletonMonoBehaviour<PopupManager>.Instance.Close<MapInfoPopup>();
            _updateMapVisuals();
            SingletonMonoBehaviour<PopupManager>.Instance.Open<UnderfireMissionPopup>(
                PopupManager.OpenFlags.Additive,
                (UnderfireMissionPopup popup) =>
                {
                    popup.Init(_underfireMission, _closedCallback);
                }
            );
        }

        /// <summary>
        /// Opens team selection additively with no init callback, unlike the timed-mission start
        /// path.
        /// </summary>
        public void OnCaseTargetClicked()
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Open<TeamSelectionPopup3D>(PopupManager.OpenFlags.Additive);
        }

        /// <summary>
        /// Resets the popup to a blank state by hiding every mode section and emptying each
        /// spawned-child container and reward holder.
        /// </summary>
        void Clear()
        {
            _dailyTrainingButton.SetActive(false);
            _timedMissionAvailable.SetActive(false);
            _timedMissionInProgress.SetActive(false);
            _regularLocation.SetActive(false);
            _dailyTraining.SetActive(false);
            _caseTargetContainer.SetActive(false);

            ClearHolder(_locationInfoRoot);

            ClearHolder(_timedMissionCharactersHolder);
            _timedMissionRewardsHolder.ClearHolder();
            _caseTargetRewardsHolder.ClearHolder();

            _timedMissionAvailableRewardsHolder.ClearHolder();
            _timedMissionFinishedRewardsHolder.ClearHolder();
        }

        /// <summary>
        /// Walks the children from last to first and destroys each one; Unity defers Destroy until
        /// the end of the frame, so the children still count until then.
        /// </summary>
        void ClearHolder(Transform t)
        {
            for (int i = t.childCount - 1; i >= 0; i--)
            {
                Destroy(t.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Converts milliseconds to zero-padded hours and minutes; 90,061,000 ms is 90,061 s, which
        /// is 1 day, 1 h and 1 min, and is shown as "01:01".
        /// </summary>
        string FormatTimeToHHMM(long milliSeconds)
        {
            int seconds = (int)(milliSeconds / 1000);
            // Whole days are subtracted and never displayed, so the hours field stays below 24.
            int days = seconds / 86400;
            seconds -= days * 24 * 60 * 60;
            int hours = seconds / 3600;
            seconds -= hours * 60 * 60;
            int minutes = seconds / 60;
            seconds -= minutes * 60;
            return string.Format("{0:D2}:{1:D2}", hours, minutes);
        }

        /// <summary>
        /// Runs every frame while a started, uncompleted mission is loaded, refreshing the timer,
        /// the speed-up cost and its colour, button interactivity and the finished panels.
        /// </summary>
        void Update()
        {
            if (_timedMissionProgress != null && _timedMissionProgress.IsStarted && !_timedMissionProgress.IsCompleted)
            {
                var t = _timedMissionProgress.TimeRemaining(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time);
                // Under 60,000 ms the UXHelpers format is used instead of HH:MM, which would show
                // "00:00" for the last minute.
                if (t < (60 * 1000))
                {
                    _timedMissionTime.text = UXHelpers.FormatTime(t);
                }
                else
                {
                    _timedMissionTime.text = FormatTimeToHHMM(t);
                }
                int cost = _timedMissionProgress.GetSpeedupCost(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time, _config.TimedMissionRushBaseCost, _config.TimedMissionRushMinuteCost);
                _speedupCost.text = cost.ToString();

                // Affordability sets both the cost colour and whether the speed-up button can be
                // pressed, each frame.
                if (SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.CanAfford(_config.TimedMissionRushCostType, cost, 0))
                {
                    _speedupCost.color = _canAffordText;
                    _timedMissionButton.interactable = true;
                }
                else
                {
                    _speedupCost.color = _cantAffordText;
                    _timedMissionButton.interactable = false;
                }

                // Mirrors the finished check in InitAreaOfInterest, so the claim button becomes
                // active as soon as the time runs out.
                var isMissionFinished = _timedMissionProgress.TimeRemaining(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time) <= 0;
                _timedMissionNotFinished.SetActive(!isMissionFinished);
                _timedMissionClaimButton.interactable = isMissionFinished;
                _timedMissionFinished.SetActive(isMissionFinished);
            }
        }
    }
}
