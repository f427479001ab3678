/*
 * Drives the street heads-up display: player name, level and XP bar, cash and diamond amounts,
 * energy, current location, the guild button, the solo mission chain widget and the case progress
 * button, plus click handlers that open other popups. OnOpen subscribes to the guild controller,
 * inbox, cashier and Helpshift events and registers callbacks that cache the location, solo clue
 * and FTUE models when they load. OnClose and OnDestroy remove those subscriptions. Update polls
 * UpdateMissionInfo every frame, and it does nothing until all three cached models are set.
 * Callers set widget visibility flags through ToggleLimitedWidgets and
 * ToggleWidgetsForSpecificCases, and those flags are read later when OnOpen runs the ToggleWidgets
 * methods.
 */
using DG.Tweening;
using MiniJSON;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.FirstTimeUserExperience;
using Pegasus.Guilds;
using Pegasus.Location;
using Pegasus.Model;
using Pegasus.Model.FirstTimeUserExperience;
using Pegasus.Model.Guilds;
using Pegasus.Model.Missions;
using Pegasus.Model.Shop;
using Pegasus.Utils;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

namespace Pegasus.UX.Popup
{
    /// <summary>
    /// Popup whose OnOpen and OnClose overrides pair subscription and unsubscription, so the HUD
    /// can be closed and reopened without stacking event handlers.
    /// </summary>
    public class StreetHUD : PopupBase
    {
        public GameObject ChatTickerPosition;

        [SerializeField]
        protected TextMeshProUGUI _playerName;

        [SerializeField]
        protected TextMeshProUGUI _playerLevel;

        /// <summary>
        /// Shows "current / required" XP for the current level, for example "250 / 1000".
        /// </summary>
        [SerializeField]
        protected TextMeshProUGUI _playerXp;

        [SerializeField]
        protected GameObject _playerInfoHolder;

        /// <summary>
        /// Fill ratio of current XP to the XP required for the next level.
        /// </summary>
        [SerializeField]
        protected Image _playerXpBar;

        //Currency Display
        [SerializeField]
        protected TextMeshProUGUI _cashName;

        [SerializeField]
        protected TextMeshProUGUI _cashAmount;

        [SerializeField]
        protected TextMeshProUGUI _goldName;

        /// <summary>
        /// Despite its name, this label shows the CurrencyType.Diamonds amount (see
        /// UpdateCurrencies).
        /// </summary>
        [SerializeField]
        protected TextMeshProUGUI _goldAmount;

        [SerializeField]
        protected EnergyMeter _energyMeter;

        /// <summary>
        /// OnOpen hides this and the daily button, and nothing else in this class shows them again.
        /// </summary>
        [SerializeField]
        private GameObject _caseButton;

        [SerializeField]
        private GameObject _dailyButton;

        /// <summary>
        /// Hidden at the start of each UpdateCaseButton call and shown again only once a current
        /// case resolves; ToggleWidgets also sets it.
        /// </summary>
        [SerializeField]
        private StreetHudCaseButton _caseProgressButton;

        [SerializeField]
        private TextMeshProUGUI _locationName;

        [SerializeField]
        private GameObject _missionMilestone1Marker;

        [SerializeField]
        private GameObject _missionMilestone2Marker;

        [SerializeField]
        private GameObject _missionNotificationBadge;

        [SerializeField]
        private GameObject _scrim;

        [SerializeField]
        private GameObject _shopButtonHolder;

        [SerializeField]
        private GameObject _settingsButtonHolder;

        [SerializeField]
        private GameObject _bottomLeftHolder;

        /// <summary>
        /// Switched between the player-location text and the map button text by the "MapOpen" and
        /// "MapClose" contexts.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI _mapButtonText;

        [SerializeField]
        protected GameObject _notificationContainer;

        [Header("Guild")]
        [SerializeField]
        private Button _guildButton;

        [SerializeField]
        protected TextMeshProUGUI _guildButtonText;

        /// <summary>
        /// Shown while the player's level has not unlocked guilds; only set when the configured
        /// guild feature level is non-zero.
        /// </summary>
        [SerializeField]
        private GameObject _guildLockedContainer;

        /// <summary>
        /// Badge shown only when the combined guild request and invitation count is above zero.
        /// </summary>
        [SerializeField]
        private GameObject _guildNotificationContainer;

        [SerializeField]
        private TextMeshProUGUI _guildNotificationAmount;

        [SerializeField]
        protected GameObject _guildLoadingIndicator;

        /// <summary>
        /// Displays the level at which guilds unlock.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI _guildUnlockedAt;

        /// <summary>
        /// Receives the count reported by Helpshift message callbacks.
        /// </summary>
        [SerializeField]
        private NumberNotificationBadge _settingsNotification;

        [Header("Solo Chain Missions")]
        [SerializeField]
        private GameObject _missionInfoHolder;
        [SerializeField]
        private TextMeshProUGUI _missionTimeLeftText;
        /// <summary>
        /// Re-initialised on every UpdateMissionInfo call, which means once per frame once the
        /// models are loaded.
        /// </summary>
        [SerializeField]
        private SoloMissionChainProgressBar _soloMissionChainProgressBar;
        [SerializeField]
        private NumberNotificationBadge _soloMissionRewardNotification;

        /// <summary>
        /// Assigned asynchronously by the model-loading callbacks in OnOpen and null until then;
        /// UpdateMissionInfo waits for all three.
        /// </summary>
        private SoloClueModel _soloClueModel;

        private LocationModel _locationModel;

        private FTUEModel _ftueModel;

        /// <summary>
        /// Cached so OnOpen, OnClose and OnDestroy unsubscribe from the same instances they
        /// subscribed to.
        /// </summary>
        private GuildController _guildController;

        private InboxController _inboxController;

        /// <summary>
        /// False after each OnOpen, so the first CheckGuildState writes the button even when its
        /// interactable flag already matches the state.
        /// </summary>
        private bool _guildStateInit;

        /// <summary>
        /// Set by ToggleLimitedWidgets before opening and cleared by ToggleWidgets when no location
        /// UI override applies; while true, the condition-based toggle methods return early.
        /// </summary>
        private bool _showLimitedWidgets;
        /// <summary>
        /// One-shot request made of a context name plus an armed flag, consumed by
        /// ToggleWidgetsBasedOnSpecificConditions.
        /// </summary>
        private string _specificCaseContext = string.Empty;
        private bool _toggleSpecificWidgets;

        public override void OnOpen()
        {
            base.OnOpen();

            // Under the location UI override, limited mode is switched on before
            // ToggleWidgets(!_showLimitedWidgets) runs near the end of this method.
            if (GameManager.Instance.ShouldOverrideRegularRules("Location", "UI"))
            {
                ToggleLimitedWidgets(true);
            }

            _notificationContainer.SetActive(false);

            // Removes handlers from any previously cached controllers first, so an open without a
            // matching close does not register each handler twice.
            if (_guildController != null)
            {
                _guildController.GuildStateChanged -= OnGuildStateChanged;
                _guildController.GuildRequestsChanged -= OnGuildRequestsChanged;
                _guildController.GuildInvitesChanged -= OnGuildInvitesChanged;
                _guildController.MessagesRead -= OnGuildMessagesRead;
            }
            if (_inboxController != null)
            {
                _inboxController.InboxChanged -= OnInboxChanged;
            }
            _guildController = GameManager.Instance.GuildController;
            _guildController.GuildStateChanged += OnGuildStateChanged;
            _guildController.GuildRequestsChanged += OnGuildRequestsChanged;
            _guildController.GuildInvitesChanged += OnGuildInvitesChanged;
            _guildController.MessagesRead += OnGuildMessagesRead;
            _inboxController = GameManager.Instance.InboxController;
            _inboxController.InboxChanged += OnInboxChanged;
            // Resets the flag so the CheckGuildState call below always applies the current guild
            // state to the button.
            _guildStateInit = false;


            _playerName.text = GameManager.Instance.PegasusModel.Player.Name;
            _playerLevel.text = GameManager.Instance.PegasusModel.Player.Level.ToString();

            var xpRequired = PlayerLevelFeatures.GetXpRequiredForLevelup(GameManager.Instance.Pipeline.ContentManager, GameManager.Instance.PegasusModel.Player.Level);
            var currentXpAmount = GameManager.Instance.PegasusModel.Player.CurrentLevelXP;
            _playerXp.text = string.Format("{0} / {1}", currentXpAmount, xpRequired);
            // The float cast avoids integer division, which would floor the ratio to 0; for
            // example 250 / 1000 gives a fill of 0.25.
            _playerXpBar.fillAmount = (float)currentXpAmount / xpRequired;

            //Currency Initialisation Setup
            _cashName.text = Localization.Instance.GetCurrencyName(CurrencyType.Cash);
            _goldName.text = Localization.Instance.GetCurrencyName(CurrencyType.Diamonds);
            // Writes the amounts once now; the cashier subscription below keeps them current
            // afterwards.
            UpdateCurrencies();

            //Currency Listeners
            GameManager.Instance.PegasusModel.Cashier.OnCurrencyChange += Cashier_OnCurrencyChange;

            // The energy meter reads from the same cashier that supplies the currency amounts.
            _energyMeter.Init(GameManager.Instance.PegasusModel.Cashier);

            _caseButton.SetActive(false);
            _dailyButton.SetActive(false);

            //Guild Check
            var guildFeatureLevel = PlayerLevelFeatures.GetLevelForLevelupFeature(GameManager.Instance.Pipeline.ContentManager, LevelupFeature.Guilds);
            // With a guild feature level of 0, the locked overlay and the unlock label are left
            // unchanged.
            if (guildFeatureLevel != 0)
            {
                _guildLockedContainer.SetActive(!PlayerLevelFeatures.HasUnlockedFeature(GameManager.Instance.Pipeline.ContentManager, LevelupFeature.Guilds, GameManager.Instance.PegasusModel.Player.Level));
                _guildUnlockedAt.text = guildFeatureLevel.ToString();
            }

            // With pending level-ups, the level-up popup opens on top and receives
            // UpdateCaseButton as its callback, so the case button refresh waits for that popup;
            // otherwise the refresh happens immediately.
            if (GameManager.Instance.PegasusModel.Player.PendingLevels > 0)
            {
                PopupManager.Instance.Open<LevelupPopup>(PopupManager.OpenFlags.Additive, (popup) =>
                {
                    popup.Init(GameManager.Instance.PegasusModel.Player.Level, UpdateCaseButton);
                });

                ToggleWidgetsBasedOnUnlockedStatus();
            }
            else
            {
                UpdateCaseButton();
            }

            //default value
            _locationName.text = string.Empty;
            //location
            GameManager.Instance.SubscribeToModelLoading<LocationModel>(GameManager.Instance.PegasusModel.LocationModelDynamic, (model) =>
            {
                _locationName.text = Localization.Instance.GetMapLocationName(model.CurrentLocationId);
                _locationModel = model;
            });

            //missions
            _missionInfoHolder.SetActive(false);
            // Reads _locationModel.CurrentLocationId, so this relies on the location callback
            // above having already assigned the model.
            GameManager.Instance.SubscribeToModelLoading<SoloClueModel>(GameManager.Instance.PegasusModel.SoloClueModelDynamic, (model) =>
            {
                _soloClueModel = model;

                // If any mission chain already started, open popup
                var missionSet = _soloClueModel.GetMissionSetByLocationId(_locationModel.CurrentLocationId, GameManager.Instance.Pipeline.Time, GameManager.Instance.PegasusModel.Cashier);
                // The mission chain popup reopens only when a mission set exists, its last result
                // is unsolved, time remains and the win streak is positive; for example, a streak
                // of 2 with 120 seconds left opens it, while a streak of 0 does not.
                if (missionSet != null
                    && !missionSet.LastMissionResultSolved)
                {
                    var time = missionSet.GetTimeRemaining(GameManager.Instance.Pipeline.Time);
                    if (time > 0 && missionSet.WinStreak > 0)
                    {
                        PopupManager.Instance.Open<MissionChainPopup>(PopupManager.OpenFlags.Additive);
                    }
                }
            });

            //FTUE
            GameManager.Instance.SubscribeToModelLoading<FTUEModel>(GameManager.Instance.PegasusModel.FTUEModelDynamic, (model) =>
          {
              _ftueModel = model;
          });

            //Guild
            UpdateGuildNotificationAmount();

            CheckGuildState();
            // Helpshift may have no instance, so the handler is only added when one exists;
            // OnClose removes it under the same check.
            if (HelpshiftCallback.Instance != null)
            {
                HelpshiftCallback.Instance.AddOnMessageReceived(OnHelpshiftMessageReceived);
            }

            // Limited mode passes false, which hides the full widget set.
            ToggleWidgets(!_showLimitedWidgets);

            ToggleWidgetsBasedOnUnlockedStatus();

            // Runs last so a pending "MapOpen" or "MapClose" request overrides the visibility that
            // ToggleWidgets just set.
            ToggleWidgetsBasedOnSpecificConditions();

        }

        /// <summary>
        /// Unity calls this every frame, and UpdateMissionInfo returns early until the override
        /// check and model checks pass.
        /// </summary>
        private void Update()
        {
            UpdateMissionInfo();
        }

        /// <summary>
        /// Only stores the flag; nothing changes on screen until OnOpen calls ToggleWidgets.
        /// </summary>
        public void ToggleLimitedWidgets(bool val = false)
        {
            _showLimitedWidgets = val;
        }

        /// <summary>
        /// Arms a one-shot request; the empty default context arms it without choosing any case.
        /// </summary>
        public void ToggleWidgetsForSpecificCases(bool val = false, string context = "")
        {
            _toggleSpecificWidgets = val;
            _specificCaseContext = context;
        }

        /// <summary>
        /// Consumes the request made by ToggleWidgetsForSpecificCases. In limited mode the request
        /// stays pending untouched.
        /// </summary>
        public void ToggleWidgetsBasedOnSpecificConditions()
        {
            if (_showLimitedWidgets)
            {
                return;
            }

            if (!_toggleSpecificWidgets) return;

            if (!string.IsNullOrEmpty(_specificCaseContext))
            {
                // Contexts other than "MapOpen" and "MapClose" change no widgets but still consume
                // the request below.
                switch (_specificCaseContext)
                {
                    case "MapOpen":
                        _settingsButtonHolder.gameObject.SetActive(false);
                        _mapButtonText.text = Localization.Instance.GetText("LOC_PLAYER_LOCATION_INDICATION");
                        _missionInfoHolder.SetActive(false);
                        break;
                    case "MapClose":
                        _settingsButtonHolder.gameObject.SetActive(true);
                        _mapButtonText.text = Localization.Instance.GetText("LOC_UI_BUTTON_MAP");
                        _missionInfoHolder.SetActive(true);
                        break;
                    default:
                        break;
                }
            }

            // The flag must be true to reach this line, so negating it clears it; the request is
            // applied at most once.
            _toggleSpecificWidgets = !_toggleSpecificWidgets;
            _specificCaseContext = string.Empty;
        }

        /// <summary>
        /// Applies the full widget set when val is true and hides it when false, with the fixed
        /// exceptions below.
        /// </summary>
        public void ToggleWidgets(bool val)
        {
            //Turning off these buttons normally is safer as we encounter some errors in FTUE otherwise when the need to be turned on
            _guildButton.gameObject.SetActive(false);

            _shopButtonHolder.gameObject.SetActive(val);
            _settingsButtonHolder.gameObject.SetActive(val);
            _caseProgressButton.gameObject.SetActive(val);
            _bottomLeftHolder.SetActive(val);
            _missionInfoHolder.SetActive(val);
            // Both the game-wide chat ticker and any ChatTicker nested under this HUD follow val;
            // passing true to GetComponentInChildren also finds inactive ones.
            GameManager.Instance.ChatTicker.gameObject.SetActive(val);

            var chatTicker = gameObject.GetComponentInChildren<ChatTicker>(true);
            if (chatTicker != null && chatTicker.gameObject != null)
            {
                chatTicker.gameObject.SetActive(val);
            }

            // The shop holder was just set to val and is now forced off, so it ends up hidden
            // whatever val is.
            _shopButtonHolder.gameObject.SetActive(false);
            LocationController.Instance.ToggleCharacterIdentificationWidgets();

            //Dont need to show name and xp since we have a special ribbon for location mode
            if (!GameManager.Instance.ShouldOverrideRegularRules("Location", "UI"))
            {
                _playerInfoHolder.SetActive(true);
                _showLimitedWidgets = false;

                FTUEManager.Instance.ToggleFTUESpecificWidgets(this);
            }
            else
            {
                _playerInfoHolder.SetActive(false);
            }
        }

        public void ToggleWidgetsBasedOnUnlockedStatus()
        {
            if (_showLimitedWidgets)
            {
                return;
            }
        }

        /// <summary>
        /// Inbox, request, invite and read events all ignore their arguments and just recount the
        /// guild badge.
        /// </summary>
        private void OnInboxChanged(Guid arg1, InboxModel arg2)
        {
            UpdateGuildNotificationAmount();
        }

        private void OnGuildRequestsChanged()
        {
            UpdateGuildNotificationAmount();
        }

        private void OnGuildInvitesChanged()
        {
            UpdateGuildNotificationAmount();
        }

        private void OnGuildMessagesRead()
        {
            UpdateGuildNotificationAmount();
        }

        /// <summary>
        /// Adds the controller's pending requests to the inbox invitations; for example 2 + 1 shows
        /// "3", and a total of 0 hides the badge. Both controllers must already be assigned, which
        /// OnOpen does before its first call.
        /// </summary>
        private void UpdateGuildNotificationAmount()
        {
            int pendingRequests = _guildController.GetPendingRequestCount() + _inboxController.GetInvitationsAmount();
            if (pendingRequests > 0)
            {
                _guildNotificationContainer.SetActive(true);
                _guildNotificationAmount.text = pendingRequests.ToString();
            }
            else
            {
                _guildNotificationContainer.SetActive(false);
            }
        }

        /// <summary>
        /// Any guild state change re-evaluates the button from scratch through CheckGuildState.
        /// </summary>
        private void OnGuildStateChanged(GuildState arg1, GuildController arg2)
        {
            CheckGuildState();
        }

        /// <summary>
        /// Checks every link of the GameManager chain before unsubscribing, so teardown still works
        /// when the manager or its model is gone. Removing a handler that was never added is a
        /// no-op for C# events, so repeating OnClose's removals here does no harm.
        /// </summary>
        private void OnDestroy()
        {
            if (GameManager.Instance != null && GameManager.Instance.PegasusModel != null && GameManager.Instance.PegasusModel.Cashier != null)
            {
                GameManager.Instance.PegasusModel.Cashier.OnCurrencyChange -= Cashier_OnCurrencyChange;
            }

            if (_guildController != null)
            {
                _guildController.GuildStateChanged -= OnGuildStateChanged;
                _guildController.GuildRequestsChanged -= OnGuildRequestsChanged;
                _guildController.GuildInvitesChanged -= OnGuildInvitesChanged;
                _guildController.MessagesRead -= OnGuildMessagesRead;
            }
            if (_inboxController != null)
            {
                _inboxController.InboxChanged -= OnInboxChanged;
            }

        }

        /// <summary>
        /// States other than None and Normal, or a missing controller, show the loading look; None
        /// and Normal make the button usable. A branch acts only when the interactable flag
        /// disagrees with it or on the first call after open, so repeated calls in the same state
        /// do nothing.
        /// </summary>
        private void CheckGuildState()
        {
            if (_guildController == null || (_guildController.GuildState != GuildState.None && _guildController.GuildState != GuildState.Normal))
            {
                if (_guildButton.interactable || _guildStateInit == false)
                {
                    _guildStateInit = true;
                    _guildLoadingIndicator.SetActive(true);
                    _guildButton.interactable = false;
                    _guildButtonText.text = Localization.Instance.GetText("LOC_UI_BUTTON_GUILDS_LOADING");
                }
            }
            else if (_guildController != null && (_guildController.GuildState == GuildState.None || _guildController.GuildState == GuildState.Normal))
            {
                if (_guildButton.interactable == false || _guildStateInit == false)
                {
                    _guildLoadingIndicator.SetActive(false);
                    _guildStateInit = true;
                    _guildButton.interactable = true;
                    // Normal shows the guild's name, and None shows the join prompt.
                    if (_guildController.GuildState == GuildState.Normal)
                    {
                        _guildButtonText.text = _guildController.Guild.Name;
                    }
                    else
                    {
                        _guildButtonText.text = Localization.Instance.GetText("LOC_UI_BUTTON_JOIN_A_GUILD");
                    }
                }
            }
        }

        /// <summary>
        /// Only the Guilds feature is handled: when unlocked at the player's level the guild button
        /// is shown, otherwise the button and its loading indicator are hidden. Other features fall
        /// through unchanged.
        /// </summary>
        private void CheckFeatureUnlocked(LevelupFeature levelupFeature)
        {
            var unlocked = false;
            if (PlayerLevelFeatures.HasUnlockedFeature(GameManager.Instance.Pipeline.ContentManager, levelupFeature, GameManager.Instance.PegasusModel.Player.Level))
            {
                unlocked = true;
            }

            switch (levelupFeature)
            {
                case LevelupFeature.Guilds:
                    if (!unlocked)
                    {
                        _guildLoadingIndicator.SetActive(false);
                        _guildButton.gameObject.SetActive(false);
                    }
                    else
                    {
                        _guildButton.gameObject.SetActive(true);
                    }
                    break;
                default:
                    break;
            }
        }

        public void UpdateMissionInfo()
        {
            // Under the location UI override the mission widget is hidden every frame and nothing
            // else is updated.
            if (GameManager.Instance.ShouldOverrideRegularRules("Location", "UI"))
            {
                _missionInfoHolder.SetActive(false);
                return;
            }
            if (_soloClueModel == null || _locationModel == null || _ftueModel == null) return;

            _soloMissionChainProgressBar.Init(_soloClueModel, _locationModel.CurrentLocationId);

            var missionSet = _soloClueModel.GetMissionSetByLocationId(_locationModel.CurrentLocationId, GameManager.Instance.Pipeline.Time, GameManager.Instance.PegasusModel.Cashier);

            //Check for widgets
            if (!FTUEManager.Instance.IsFTUEComplete())
            {
                if (FTUEManager.Instance.SceneNameToVisibleWidgetsMap == null || !FTUEManager.Instance.SceneNameToVisibleWidgetsMap.ContainsKey("StreetHUD") || !FTUEManager.Instance.SceneNameToVisibleWidgetsMap["StreetHUD"].Contains(_missionInfoHolder.name))
                {
                    _missionInfoHolder.SetActive(false);
                }
            }
            else
            {
                // After FTUE, the widget shows only when this location has a mission set and the
                // map popup is not open.
                _missionInfoHolder.SetActive(missionSet != null && !PopupManager.Instance.IsOpen<MapPopup>());
            }

            // Without a mission set the reward badge gets 0 and the timer text keeps its previous
            // value.
            var numberRewardAvailable = 0;
            if (missionSet != null)
            {
                var timeRemainingInSeconds = missionSet.GetTimeRemaining(GameManager.Instance.Pipeline.Time);
                _missionTimeLeftText.text = UXHelpers.FormatTime(timeRemainingInSeconds);

                numberRewardAvailable = missionSet.GetNumberRewardAvailable(GameManager.Instance.PegasusModel.Cashier);

            }
            _soloMissionRewardNotification.Init(numberRewardAvailable);
        }

        public void UpdateName()
        {
            _playerName.text = GameManager.Instance.PegasusModel.Player.Name;
        }

        /// <summary>
        /// Hides the button, then loads the case container model. If there is no current case, the
        /// available-case check and selection of case 1 run first, and the current case is read
        /// again. The button reappears only if a case then exists.
        /// </summary>
        public void UpdateCaseButton()
        {
            _caseProgressButton.gameObject.SetActive(false);

            GameManager.Instance.Pipeline.LoadModel<CaseContainerModel>(GameManager.Instance.PegasusModel.CaseContainerDynamic, (model) =>
            {
                var currentCase = model.GetCurrentCase(GameManager.Instance.Pipeline.ContentManager);
                if (currentCase == null)
                {
                    GameManager.Instance.Pipeline.ExecuteCommand(new CheckAvailableCasesCommand(model));
                    GameManager.Instance.Pipeline.ExecuteCommand(new SelectCaseCommand(1, model, GameManager.Instance.PegasusModel.Cashier));
                }

                currentCase = model.GetCurrentCase(GameManager.Instance.Pipeline.ContentManager);
                if (currentCase != null)
                {
                    _caseProgressButton.gameObject.SetActive(true);
                    _caseProgressButton.UpdateVisualisation(model, currentCase, StreetHudCaseButton.ButtonStatus.None);
                }

                // The null check inside lets this run even when no case could be selected.
                ShowCaseProgressionIfNeeded(currentCase);
            });
        }

        private void ShowCaseProgressionIfNeeded(CaseProgressionModel currentCase)
        {
            if (currentCase != null && currentCase.Status == CaseProgressionModel.CaseStatus.MissionJustCompleted)
            {
                PopupManager.Instance.Open<CaseProgressionPopup>(PopupManager.OpenFlags.Additive);
            }
        }

        /// <summary>
        /// Mirrors OnOpen's subscriptions; OnOpen's own removal step covers any controller handlers
        /// still attached if the HUD is opened again.
        /// </summary>
        public override void OnClose()
        {
            base.OnClose();
            GameManager.Instance.PegasusModel.Cashier.OnCurrencyChange -= Cashier_OnCurrencyChange;
            if (HelpshiftCallback.Instance != null)
            {
                HelpshiftCallback.Instance.RemoveOnMessageReceived(OnHelpshiftMessageReceived);
            }
            if (_guildController != null)
            {
                _guildController.GuildStateChanged -= OnGuildStateChanged;
                _guildController.GuildRequestsChanged -= OnGuildRequestsChanged;
                _guildController.GuildInvitesChanged -= OnGuildInvitesChanged;
                _guildController.MessagesRead -= OnGuildMessagesRead;
            }
            if (_inboxController != null)
            {
                _inboxController.InboxChanged -= OnInboxChanged;
            }

        }

        #region Events
        /// <summary>
        /// Both arguments are ignored; any currency change refreshes both displayed amounts.
        /// </summary>
        private void Cashier_OnCurrencyChange(int amount, CurrencyType currencyType)
        {
            UpdateCurrencies();
        }

        private void OnHelpshiftMessageReceived(int val)
        {
            _settingsNotification.Init(val);
        }
        #endregion

        #region Currencies
        /// <summary>
        /// Reads cash for the cash label and diamonds for the label named gold.
        /// </summary>
        public void UpdateCurrencies()
        {
            _cashAmount.text = GameManager.Instance.PegasusModel.Cashier.GetCurrencyAmount(CurrencyType.Cash).ToString();
            _goldAmount.text = GameManager.Instance.PegasusModel.Cashier.GetCurrencyAmount(CurrencyType.Diamonds).ToString();
        }
        #endregion

        #region User Clicks Functions
        public void ButtonSettingsClick()
        {
            PopupManager.Instance.Open<SettingsPopup>(PopupManager.OpenFlags.Additive, null);
        }

        /// <summary>
        /// Opens the gacha reveal popup, and once the gacha model loads, opens the selection popup
        /// sorted on top, initialised with the shop config and the reveal popup instance.
        /// </summary>
        public void ButtonAClick()
        {
            BakedLightPopupBase.OpenBakedLightPopup<GachaRevealPopup>(PopupManager.OpenFlags.Additive, (g) =>
            {
                GameManager.Instance.SubscribeToModelLoading<GachaModel>(GameManager.Instance.PegasusModel.Gacha, (a) =>
                {
                    PopupManager.Instance.Open<GachaSelectionPopup>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive, (m) =>
                    {
                        m.Init(GameManager.Instance.Pipeline.ContentManager.GetContent<ShopConfig>("ShopConfig"), g);
                    });
                });
            });
        }

        public void ButtonBClick()
        {
            PopupManager.Instance.Open<MissionChainPopup>(PopupManager.OpenFlags.Additive);
        }

        public void ButtonCClick()
        {
            TransitionPopup.OpenWithIntro<CharacterRosterPopup>(PopupManager.OpenFlags.Additive, null);
        }

        public void ButtonDClick()
        {
            PopupManager.Instance.Open<TimedMissionListPopup>(PopupManager.OpenFlags.Additive);
        }

        public void ButtonEClick()
        {
            PopupManager.Instance.Open<TeamSelectionPopup3D>(PopupManager.OpenFlags.Additive);
        }

        public void ButtonFClick()
        {
            PopupManager.Instance.Open<DailyDungeonListPopup>(PopupManager.OpenFlags.Additive, (popup) => popup.Init(null));
        }

        /// <summary>
        /// Toggles the map. When it is closed, the map opens, the shared chat ticker moves to the
        /// map's anchor, and this HUD closes. When it is already open, the map's own close-button
        /// handler runs.
        /// </summary>
        public void ButtonGClick()
        {
            if (!PopupManager.Instance.IsOpen<MapPopup>())
            {
                PopupManager.Instance.Open<MapPopup>(PopupManager.OpenFlags.Additive, (popup) =>
                {
                    GameManager.Instance.SetChatTicker(popup.ChatTickerPosition);
                });

                PopupManager.Instance.Close<StreetHUD>();
            }
            else
            {
                PopupManager.Instance.Get<MapPopup>((popup) =>
                {
                    popup.OnCloseButtonClicked();
                });
            }
        }

        public void ShopClicked()
        {
            PopupManager.Instance.Open<ShopPopup>(PopupManager.OpenFlags.Additive, (popup) =>
            {
                popup.Init(GameManager.Instance.Pipeline.ContentManager.GetContent<ShopConfig>("ShopConfig"));
            });
        }

        public void CaseProgressionClicked()
        {
            PopupManager.Instance.Open<CaseProgressionPopup>(PopupManager.OpenFlags.Additive);
        }

        public void LeaderboardClicked()
        {
            PopupManager.Instance.Open<LeaderboardPopup>(PopupManager.OpenFlags.Additive);
        }

        /// <summary>
        /// Only the Normal and None states open a popup; in any other state the click does nothing,
        /// matching the disabled button set by CheckGuildState.
        /// </summary>
        public void ButtonGuildsClick()
        {
            if (GameManager.Instance.GuildController.GuildState == GuildState.Normal)
            {
                PopupManager.Instance.Open<GuildInfoPopup>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive, (obj) =>
                {
                    obj.Init(GameManager.Instance.GuildController.GuildId);
                });
            }
            else if (GameManager.Instance.GuildController.GuildState == GuildState.None)
            {
                PopupManager.Instance.Open<GuildBrowsingPopup>(PopupManager.OpenFlags.Additive, (obj) =>
                {
                    obj.Init();
                });
            }
        }

        public void ButtonChatClick()
        {
            // The chat popup is initialised with no arguments as soon as it opens.
            PopupManager.Instance.Open<ChatPopup>(PopupManager.OpenFlags.Additive,
                (obj) =>
                {
                    obj.Init();
                });
        }

        #endregion
    }
}
