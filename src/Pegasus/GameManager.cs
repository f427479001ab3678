/*
 * Boots and runs the game client from one persistent singleton. Awake configures logging, popups
 * and a fresh command pipeline whose callbacks route session, error, server-status and token
 * events back into this class. Start flushes cached analytics and creates a session with the
 * stored device token; a successful login starts LoadGame, which loads content sheets in batches,
 * asset bundles, the player, FTUE steps, inbox, guild and secondary authentication, then sets
 * _readyToEnter. Scene-entry coroutines poll IsReadyToEnter, which also needs the initial-asset
 * and localization flags set by their own callbacks. Error and status popups offer Reload, which
 * tears state down and runs Awake and InitializeGame again on this same object.
 */
using Brivatec.Sdk;
using Brivatec.Sdk.Math;
using Brivatec.Sdk.Communication;
using Logger = UnityEngine.Debug;
using Localization = Pegasus.UX.Localization;
using Brivatec.Sdk.Serializers;

using QuareTor.Sdk;
using QuareTor.Sdk.Analytics;
using QuareTor.Sdk.AssetBundleManager;
using QuareTor.Sdk.Audio;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using QuareTor.Sdk.Logging;
using QuareTor.Sdk.Utils;
using QuareTor.Sdk.UX.Globalization;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Pegasus.FirstTimeUserExperience;
using Pegasus.FirstTimeUserExperience.Debug;
using Pegasus.Combat;
using Pegasus.Guilds;
using Pegasus.Leaderboard;
using Pegasus.Location;
using Pegasus.Model;
using Pegasus.Model.FirstTimeUserExperience;
using Pegasus.Model.Combat;
using Pegasus.Model.Shop;
using Pegasus.Model.Analytics;
using Pegasus.Model.Character;
using Pegasus.Model.Guilds;
using Pegasus.Model.Missions;
using Pegasus.Model.Discovery;
using Pegasus.Model.SupportCommands;
using Pegasus.SecondaryAuthenticator;
using Pegasus.Social;
using Pegasus.UX;
using Pegasus.UX.FTUE;
using Pegasus.UX.Popup;
using Pegasus.Utils;
using Pegasus.Externals;

namespace Pegasus
{
    /// <summary>
    /// Other systems reach the controllers, the pipeline and PegasusModel through the singleton
    /// Instance, so most state here is public. Awake marks the object DontDestroyOnLoad, and Reload
    /// re-initializes it in place rather than replacing it.
    /// </summary>
    public class GameManager : SingletonMonoBehaviour<GameManager>
    {
        /// <summary>
        /// Applied in Awake as Application.targetFrameRate, with vSync switched off first so the
        /// cap takes effect.
        /// </summary>
        public const int TARGET_FPS = 30;

        /// <summary>
        /// Obtained in Awake before the first UpdateLoadingStep call, which logs through it.
        /// </summary>
        private ILog _log;

        /// <summary>
        /// Rebuilt on every Awake, reload included; commands, content sheets, model loads, session
        /// creation and logout all go through it.
        /// </summary>
        public CommandPipeline Pipeline;

        /// <summary>
        /// LeaderboardController and SocialMissionsController are built in Awake right after
        /// pipeline setup, while PlayerInfoController stays null until
        /// InitializePrimaryModelAndPlayerInfo runs; Update checks it for null for that reason.
        /// </summary>
        public LeaderboardController LeaderboardController { get; private set; }
        public SocialMissionsController SocialMissionsController { get; private set; }
        public PlayerInfoController PlayerInfoController { get; private set; }
        /// <summary>
        /// Not assigned in this class; LoadScene and LoadStreet call LoadInitialScenes on it
        /// directly, so it has to be set before any location loads.
        /// </summary>
        public Location.TransitionManager TransitionManager;

        /// <summary>
        /// Created in InitializeGuild from the player, the pipeline and InboxController, so
        /// InitializeGameInbox must run first, as it does in LoadGame.
        /// </summary>
        public GuildController GuildController;
        public InboxController InboxController;
        /// <summary>
        /// Only created when not in offline mode, by InitializeSecondaryAuthenticator;
        /// MarkFTUERetirementDone checks the same offline flag before using it.
        /// </summary>
        public SecondaryAuthenticatorController SecondaryAuthenticatorController;

        /// <summary>
        /// Null until LoginCallback assigns the session's primary model, and set back to null by
        /// ReloadCoroutine; nearly every loading step dereferences it.
        /// </summary>
        public PegasusModel PegasusModel { get; protected set; }
        /// <summary>
        /// Filled synchronously from streaming assets in Awake, then replaced when the pipeline
        /// load started by LoadHelpshiftGed completes.
        /// </summary>
        public HelpshiftConfigList HelpShiftConfig;

        /// <summary>
        /// Holds the dictionary handed over by the pipeline's service-token callback; each value
        /// was also registered with SDKManager under its key.
        /// </summary>
        public Dictionary<string, string> ServiceTokens;

        /// <summary>
        /// Instantiated lazily by SetChatTicker; the resulting instance is kept in ChatTicker and
        /// reparented on later calls.
        /// </summary>
        public ChatTicker ChatTickerPrefab;
        public ChatTicker ChatTicker { get; private set; }

        /// <summary>
        /// Set once the server reports that an app upgrade is required, right before the update
        /// popup opens.
        /// </summary>
        public bool ShouldUpdateApp = false;
        /// <summary>
        /// True after a successful login; ErrorCallback and error-severity server statuses set it
        /// back to false.
        /// </summary>
        public bool PipelineActive = false;
        /// <summary>
        /// BeginSecondaryAuthentication waits until this becomes true; this class itself only
        /// resets it, at the end of LoadGame and during reload.
        /// </summary>
        public bool SecondaryAuthenticatorLoginPromptDone = false;
        /// <summary>
        /// While true, IsReadyToEnter returns false, which holds every coroutine that waits on it;
        /// Awake resets it.
        /// </summary>
        public bool GameWillRestart = false;

        public const string Context_Combat = "Combat";
        public const string Context_Location = "Location";
        public const string RuleType_UI = "UI";
        public const string RuleType_OverlayUI = "OverlayUI";
        public const string RuleType_Autoplay = "Autoplay";

        /// <summary>
        /// Loaded as part of INITIAL_GED_SHEETS and read back under the same path by
        /// LoadLeaderboard, so both uses must keep this exact key.
        /// </summary>
        private const string ConfigListGed = "BinaryGed/ConfigList";

        /// <summary>
        /// Loaded by LoadRemainingGed, which LoadGame starts only after BeginInitialSceneLoad has
        /// been launched, so these sheets are not guaranteed to be present while the first scene
        /// decision runs.
        /// </summary>
        public static readonly string[] GED_SHEETS = new string[]{
            "BinaryGed/AIValuesList",
            "BinaryGed/CharacterClassList",
            "BinaryGed/MemoryUpgradeList",
            "BinaryGed/MemoryRemovalCostsList",
            "BinaryGed/MemoryCurvesNewList",
            "BinaryGed/MemoryTagsList",
            "BinaryGed/EvolutionMaterialsList",
            "BinaryGed/EvolutionAmountsList",
            "BinaryGed/DailyDungeonsList",
            "BinaryGed/LocationUnlockList",
            "BinaryGed/MapTileConfigList",
            "BinaryGed/NarrativeList",
            "BinaryGed/StoryMissionsList",
            "BinaryGed/StoryBattlesList",
            "BinaryGed/NarrativeMomentsList",
            "BinaryGed/SpecialMomentsList",
            "BinaryGed/FakePlayerProfilesList",
            "BinaryGed/EvidenceList",
            "BinaryGed/BattleXPList",
            "BinaryGed/BattleXPBonusList",
            "BinaryGed/UnderfireMissionsList",
            "BinaryGed/UnderFireMissionReductionList",
            "BinaryGed/GuildRanksList",
            "BinaryGed/GuildSearchParamsList",
            "BinaryGed/EvidenceGatheringList",
            "BinaryGed/FTUEMultiStepList",
        };

        /// <summary>
        /// Loaded first in LoadGame, before the asset bundle collection and player setup; it
        /// includes the MapLocationsList that LoadScene and LoadStreet look up by location id.
        /// </summary>
        public static readonly string[] INITIAL_GED_SHEETS = new string[]
        {
            ConfigListGed,
            "BinaryGed/FTUEBattlesList",
            "BinaryGed/MapLocationsList",
            "BinaryGed/FTUEList",
            "BinaryGed/GachaBoxList",
            "BinaryGed/PlayerXPList",
            "BinaryGed/CharactersList",
            "BinaryGed/XpItemsList",
        };

        /// <summary>
        /// Needed before CreatePlayerCommand runs for a new player; for an existing player they are
        /// loaded later in LoadGame, and _createPlayerGedLoaded prevents a second load.
        /// SetGachaNotifications reads the GachaList from this batch.
        /// </summary>
        public static readonly string[] CREATE_PLAYER_GED_SHEETS = new string[]
        {
            "BinaryGed/GachaList",
            "BinaryGed/MapConfigList",
            "BinaryGed/MemoriesList",
            "BinaryGed/LocationChallengesList",
            "BinaryGed/GrindMissionsList",
            "BinaryGed/StatLimitsList",
            "BinaryGed/CharacterCurveList",

            "BinaryGed/SkillsList",
            "BinaryGed/SkillExpressionsList",
            "BinaryGed/SkillEffectsList",
            "BinaryGed/CharacterAlignmentList",
            "BinaryGed/MemoriesPowerCurveList",
            "BinaryGed/MemoryStatBonusesList",
            "BinaryGed/MemoryCurvesList",
            "BinaryGed/TimedMissionsList",
        };

        /// <summary>
        /// Text shown by the loading UI through GetLoadingState; overwritten by each loading step,
        /// by errors and by the reload path.
        /// </summary>
        private string _loadingState = "";
        /// <summary>
        /// Countdown shared by the three sheet loaders: each sets it to its list length, OnGEDLoad
        /// decrements it once per loaded sheet, and the loader waits until it reaches zero. For
        /// example LoadInitialGed sets it to 8 and finishes after the eighth callback. Because it
        /// is shared, only one batch may be in flight at a time, which LoadGame keeps by yielding
        /// on each batch in turn.
        /// </summary>
        private int _gedSheetsToLoad = 0;

        /// <summary>
        /// Time the current loading step began; UpdateLoadingStep reports the gap since it as
        /// PreviousStepDuration and then moves it forward.
        /// </summary>
        private float _timestamp;
        /// <summary>
        /// 60 * 1000 = 60,000, in whatever units Pipeline.Time uses, since Update adds it to the
        /// last ping time and compares the sum with Pipeline.Time.
        /// </summary>
        private readonly long _onlineUpdateInterval = 60 * 1000;
        /// <summary>
        /// Starting at 0, the first ping goes out on the first eligible frame in which
        /// Pipeline.Time is above 60,000.
        /// </summary>
        private long _lastOnlineUpdate = 0;
        /// <summary>
        /// Turned on by BeginInitialSceneLoad once a first scene has been chosen; until then Update
        /// sends no online pings.
        /// </summary>
        private bool _updateOnlineState = false;
        /// <summary>
        /// Set at the end of LoadGedForCreatePlayer so that LoadGame skips that batch when a new
        /// player already loaded it.
        /// </summary>
        private bool _createPlayerGedLoaded = false;
        /// <summary>
        /// Set by the initial-download callback, or immediately in offline mode; one of the three
        /// conditions of IsReadyToEnter.
        /// </summary>
        private bool _initialAssetsLoaded = false;
        /// <summary>
        /// Set once by OnLanguageChanged after the first language switch started in
        /// BeginLoadingLocalization.
        /// </summary>
        private bool _localizationLoaded = false;
        private string _lastStep;
        /// <summary>
        /// True only after LoadGame has finished every step; an AccountRestore server status clears
        /// it, which stalls any pending scene entry.
        /// </summary>
        private bool _readyToEnter = false;
        /// <summary>
        /// Opened by the button of the update popup shown by ShowUpdateAppPopup.
        /// </summary>
        private string _storeUrl = "market://details?id=com.example.game";

        public delegate void OnPopupUIReady(PopupBase pop);
        /// <summary>
        /// Starts with an empty handler so raising it never hits a null delegate; Awake adds
        /// OnPegasusPopupUIReady and ReloadCoroutine removes it before calling Awake again, keeping
        /// one subscription per run.
        /// </summary>
        public event OnPopupUIReady PopupUIReady = popup => { };

        /// <summary>
        /// Unity calls this once at creation, and ReloadCoroutine calls it again by hand, so every
        /// step here has to work on an object that has already run.
        /// </summary>
        private void Awake()
        {
            // On a reload this halts the loading and waiting coroutines left over from the
            // previous run so they cannot act on the new pipeline.
            StopAllCoroutines();

            Screen.autorotateToLandscapeLeft = true;
            Screen.autorotateToLandscapeRight = true;

            // The object persists across reloads, so every readiness flag goes back to its
            // starting value before loading begins again.
            _updateOnlineState = false;
            _createPlayerGedLoaded = false;
            _initialAssetsLoaded = false;
            _localizationLoaded = false;
            _readyToEnter = false;
            GameWillRestart = false;

            // Log level and UDP endpoint come from the active build configuration and are set
            // before the logger is obtained.
            LogManager.SetLogLevel(BuildConfiguration.Active.DefaultLogLevel);
            LogManager.SetUdpEndpoint(BuildConfiguration.Active.LogUdpEndpoint);

            _log = LogManager.GetLogger<GameManager>();
            _timestamp = Time.time;

            // Keeps this object alive through scene loads, including the switch to
            // DummyLoadingScene during reload.
            DontDestroyOnLoad(gameObject);
            // Reads the config synchronously from streaming assets, so a copy exists before the
            // pipeline can load one.
            InitializeHelpshiftConfig();

            // These popup subscriptions drive the FTUE triggers; ReloadCoroutine removes them
            // before it calls Awake again.
            SingletonMonoBehaviour<PopupManager>.Instance.PopupOpened += OnPegasusPopupOpened;
            SingletonMonoBehaviour<PopupManager>.Instance.FocusChanged += OnPegasusPopupFocusChanged;
            PopupUIReady += OnPegasusPopupUIReady;

            // The loading screen goes up before the pipeline is built so that something is visible
            // during setup and login.
            SingletonMonoBehaviour<PopupManager>.Instance.Open<LoadingScreen>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive);

            var gameCode = BuildConfiguration.Active.GameCode;
            var gameVersion = BuildConfiguration.Active.RuntimeServerVersion;
            var serverEndpoint = BuildConfiguration.Active.ServerEndpoint;
            var serverPort = BuildConfiguration.Active.ServerPort;
            // The new PegasusModel passed here is the instance the session is expected to return
            // to LoginCallback, which casts the primary model back to PegasusModel.
            Pipeline = UnityCommandPipeline.Create(gameCode, gameVersion, new PegasusModel(), BuildConfiguration.Active.OfflineMode);
            // Starts localization with the default language; BeginLoadingLocalization later
            // switches to the player's preferred one.
            QuareTor.Sdk.UX.Globalization.Localization.Instance.Initialize(Pipeline, QuareTor.Sdk.UX.Globalization.Localization.DefaultLanguage);

            // Sent first after the logger exists; UpdateLoadingStep skips a step name equal to the
            // previous one.
            UpdateLoadingStep("Awake");

            // Wires the pipeline's callbacks to this class: OnError to ErrorCallback, session
            // creation to LoginCallback, which starts LoadGame, server status to
            // ServerStatusCallback, and both token events to the handlers that store them; the
            // serializer is the one PegasusModel uses.
            Pipeline.Setup(
                new PipelineOptions
                {
                    DeviceModel = SystemInfo.deviceModel,
                    DeviceOperatingSystem = SystemInfo.operatingSystem,
                    GameCode = gameCode,
                    GameVersion = gameVersion,
                    OnError = ErrorCallback,
                    OnSessionCreated = LoginCallback,
                    OnServerStatus = ServerStatusCallback,
                    OnDeviceTokenCreated = OnTokenCreated,
                    OnServiceTokensCreated = OnServiceTokensCreated,
                    ServerEndpoint = serverEndpoint,
                    ServerPort = serverPort,
                    Serializer = PegasusModel._serializer,
                    ExternalServiceNames = new[]
                    {
                        "Helpshift",
                        "Leanplum",
                        "Adjust",
                    }
                });


            // Both controllers take the pipeline in their constructors, so they are created only
            // after Setup.
            LeaderboardController = new LeaderboardController(Pipeline);
            SocialMissionsController = new SocialMissionsController(Pipeline);

            // The debug menu prefab is created only when no instance exists yet, which keeps a
            // reload from adding a second one.
            if (BuildConfiguration.Active.ShowDebugMenu)
            {
                if (DebugMenu.Instance == null)
                {
                    GameObject.Instantiate(Resources.Load<GameObject>("DebugMenu"));
                }
            }

            // The FPS overlay is instantiated only if none exists, then enabled.
            if (BuildConfiguration.Active.ShowDebugFPS)
            {
                if (HUDFPS.Instance == null)
                {
                    if (HUDFPS.Instance == null)
                    {
                        GameObject.Instantiate(Resources.Load<GameObject>("HUDFPS"));
                    }
                    HUDFPS.Instance.enabled = true;
                }
            }

            // Builds without the debug menu get the TestBuildFeedback prefab instead.
            if (!BuildConfiguration.Active.ShowDebugMenu)
            {
                GameObject.Instantiate(Resources.Load<GameObject>("TestBuildFeedback"));
            }

            // With vSyncCount above zero Unity ignores targetFrameRate, so vSync is turned off
            // first for the 30 FPS cap to apply.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = TARGET_FPS;
        }

        /// <summary>
        /// The loading UI reads the current step or error text through this accessor.
        /// </summary>
        public string GetLoadingState()
        {
            return _loadingState;
        }

        public void SetLoadingState(string state)
        {
            _loadingState = state;
        }

        /// <summary>
        /// When the player is not playing the FTUE, no popup opens: once the FTUE model is loaded
        /// the current step is marked complete and the manager advances to the next step. Otherwise
        /// the combat turn is recorded and the FTUE popup opens on top. Callers reach this only
        /// when CurrentFTUEStep is non-null, which the Id access needs.
        /// </summary>
        private void OpenFTUEPopup()
        {
            if (!SingletonMonoBehaviour<FTUEManager>.Instance.ShouldPlayFTUE)
            {
                this.SubscribeToModelLoading(PegasusModel.FTUEModelDynamic, (model) =>
                {
                    Pipeline.ExecuteCommand(new MarkFTUEStepCompleteCommand(model, PegasusModel.Combat, SingletonMonoBehaviour<FTUEManager>.Instance.CurrentFTUEStep.Id));
                    SingletonMonoBehaviour<FTUEManager>.Instance.SetCurrentFTUEStep(model.GetNextFTUEStep());
                });
                return;
            }

            // Stores the combat turn at the moment the step shows, so FTUE code can compare it
            // against later turns.
            SingletonMonoBehaviour<FTUEManager>.Instance.CombatTurnOnLastFTUEStep = SingletonMonoBehaviour<FTUEManager>.Instance.CurrentCombatTurn;
            // SortOnTop together with Additive opens the FTUE popup above the current popup
            // without closing it; Init runs once the popup exists.
            SingletonMonoBehaviour<PopupManager>.Instance.Open<FTUEPopup>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive, (ftuePopup) =>
            {
                ftuePopup.Init();
            });
        }

        /// <summary>
        /// Opens the current FTUE step when a popup whose GameObject name equals the step's
        /// SceneName opens and the step's context is "PopupOpened". For example, a step with
        /// SceneName X fires when a popup named X opens but not for any other name.
        /// </summary>
        private void OnPegasusPopupOpened(PopupBase popup)
        {
            FTUE ftue = SingletonMonoBehaviour<FTUEManager>.Instance.CurrentFTUEStep;
            if (ftue != null)
            {
                string sceneName = ftue.SceneName;
                if (!string.IsNullOrEmpty(sceneName) &&
                    !string.IsNullOrEmpty(popup.name))
                {
                    // Popups whose names contain "FTUE" are skipped, so opening the FTUE popup
                    // itself cannot trigger another FTUE popup.
                    if (sceneName.Equals(popup.name) && !popup.name.Contains("FTUE"))
                    {
                        if (ftue.Context.Equals("PopupOpened"))
                        {
                            OpenFTUEPopup();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same match as OnPegasusPopupOpened, but fires when focus moves to the matching popup and
        /// the step's context is "PopupBroughtToTop"; a null popup is ignored.
        /// </summary>
        private void OnPegasusPopupFocusChanged(PopupBase popup)
        {
            FTUE ftue = SingletonMonoBehaviour<FTUEManager>.Instance.CurrentFTUEStep;
            if (ftue != null && popup != null)
            {
                string sceneName = ftue.SceneName;
                if (!string.IsNullOrEmpty(sceneName) &&
                    !string.IsNullOrEmpty(popup.name))
                {
                    if (sceneName.Equals(popup.name) && !popup.name.Contains("FTUE"))
                    {
                        if (ftue.Context.Equals("PopupBroughtToTop"))
                        {
                            OpenFTUEPopup();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same match again for the "PopupUIReady" context; it runs when a popup reports itself
        /// ready through NotifyUIReady.
        /// </summary>
        private void OnPegasusPopupUIReady(PopupBase popup)
        {
            FTUE ftue = SingletonMonoBehaviour<FTUEManager>.Instance.CurrentFTUEStep;
            if (ftue != null && popup != null)
            {
                string sceneName = ftue.SceneName;
                if (!string.IsNullOrEmpty(sceneName) &&
                    !string.IsNullOrEmpty(popup.name))
                {
                    if (sceneName.Equals(popup.name) && !popup.name.Contains("FTUE"))
                    {
                        if (ftue.Context.Equals("PopupUIReady"))
                        {
                            OpenFTUEPopup();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lets other code trigger the current step outside popup events. An "InGameEventTrigger"
        /// step opens at once whatever is on screen; "BattleStart" and "BattleEnd" steps open only
        /// when the topmost popup's name equals the step's SceneName and contains no "FTUE".
        /// </summary>
        public void CheckAndDisplayFTUE()
        {
            FTUE ftue = SingletonMonoBehaviour<FTUEManager>.Instance.CurrentFTUEStep;
            if (ftue == null)
            {
                return;
            }
            PopupBase topMostPopup = SingletonMonoBehaviour<PopupManager>.Instance.FindTopmostPopup();
            // The topmost popup is looked up first, but this context ignores it and opens the step
            // directly.
            if (ftue.Context.Equals("InGameEventTrigger"))
            {
                OpenFTUEPopup();
                return;
            }
            // No topmost popup means no battle-context step can match, so nothing opens.
            if (topMostPopup != null)
            {
                string sceneName = ftue.SceneName;
                if (!string.IsNullOrEmpty(sceneName) &&
                    !string.IsNullOrEmpty(topMostPopup.name))
                {
                    if (sceneName.Equals(topMostPopup.name) && !topMostPopup.name.Contains("FTUE"))
                    {
                        if (ftue.Context.Equals("BattleStart") || ftue.Context.Equals("BattleEnd"))
                        {
                            OpenFTUEPopup();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raising PopupUIReady runs OnPegasusPopupUIReady and any other subscriber with the popup
        /// that just became ready.
        /// </summary>
        public void NotifyUIReady(PopupBase popup)
        {
            if (PopupUIReady != null)
            {
                PopupUIReady(popup);
            }
        }

        /// <summary>
        /// Logs only the key of each entry, registers each value with SDKManager under its key,
        /// then keeps the dictionary in ServiceTokens.
        /// </summary>
        private void OnServiceTokensCreated(Dictionary<string, string> tokens)
        {
            var sb = new StringBuilder();
            sb.AppendLine("ServiceTokens:");
            foreach (var keyPair in tokens)
            {
                sb.AppendLine(string.Format("Token: {0}", keyPair.Key));
                // SetUserIdService takes the value first and the key second.
                SDKManager.Instance.SetUserIdService(keyPair.Value, keyPair.Key);
            }
            ServiceTokens = tokens;

            Logger.Log(sb.ToString());
        }

        /// <summary>
        /// Start runs once per object lifetime; the reload path calls InitializeGame directly
        /// because Start is not repeated.
        /// </summary>
        private void Start()
        {
            StartCoroutine(StartLogging());
        }


        /// <summary>
        /// Session creation waits until the analytics manager has the pipeline and has flushed its
        /// cached events, so those events go through the new pipeline before login traffic starts.
        /// </summary>
        private IEnumerator StartLogging()
        {
            if (Pipeline != null)
            {
                bool analyticsManagerFlushed = false;
                ClientAnalyticsManager.Instance.SetCommandPipeline(Pipeline);

                // The flush reports completion through this callback only; the loop below yields a
                // frame at a time until it arrives.
                ClientAnalyticsManager.Instance.FlushCache(() => { analyticsManagerFlushed = true; });
                while (!analyticsManagerFlushed)
                {
                    yield return null;
                }
            }

            InitializeGame();
        }

        /// <summary>
        /// Stores the new device token as Base64 in PlayerPrefs under "DeviceToken", where
        /// InitializeGame reads it on the next session creation; a player reset deletes the key.
        /// </summary>
        void OnTokenCreated(byte[] token)
        {
            PlayerPrefs.SetString("DeviceToken", Convert.ToBase64String(token));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Creates the session with the stored device token; the result comes back through
        /// LoginCallback on success or ErrorCallback on failure.
        /// </summary>
        void InitializeGame()
        {
            _log.Debug(() => "Loading Game");

            var tokenString = PlayerPrefs.GetString("DeviceToken");
            // An empty or missing stored string yields a null token instead of an empty byte
            // array.
            var token = string.IsNullOrEmpty(tokenString) ? null : Convert.FromBase64String(tokenString);

            if (BuildConfiguration.Active.OfflineMode)
            {
                UpdateLoadingStep("InitializeGame");
            }
            else
            {
                UpdateLoadingStep("InitializeGame");
            }
            // With a null token the pipeline receives no previous device identity for this
            // session.
            Pipeline.CreateSession(token);
        }

        /// <summary>
        /// Reached from ErrorCallback for CreateSession errors; it replaces the "Loading failed"
        /// text ErrorCallback just set with "Login failed" plus the error type and message.
        /// </summary>
        private void LoginErrorCallback(SdkTransportError errorType, string error)
        {
            UpdateLoadingStep("LoginError");
            _loadingState = "Login failed\n" + errorType + "\n" + error;
            Logger.LogError(errorType + " " + error);
        }

        /// <summary>
        /// Marks the pipeline active, records the login step, adopts the session's primary model
        /// and starts the LoadGame sequence.
        /// </summary>
        private void LoginCallback(PrimaryModel primaryModel, string applicationVersion)
        {
            PipelineActive = true;
            UpdateLoadingStep("LoginCompleted");
            // The cast holds because the pipeline was created with a PegasusModel in Awake; any
            // other primary model type would throw an InvalidCastException here.
            PegasusModel = (PegasusModel)primaryModel;
            StartCoroutine(LoadGame());
        }

        /// <summary>
        /// Main loading sequence. Steps that return a coroutine are awaited in order because later
        /// ones read what earlier ones loaded; the rest start work whose completion is tracked
        /// through flags that IsReadyToEnter checks.
        /// </summary>
        private IEnumerator LoadGame()
        {
            _readyToEnter = false;
            _localizationLoaded = false;
            _initialAssetsLoaded = false;

            // Add device infos
            Pipeline.ExecuteCommand(new DeviceInfoAnalyticsCommand(DeviceInfoHelper.GetDeviceInfo()));

            // Neither call is awaited: the config load completes through its own callback, and
            // localization signals completion through OnLanguageChanged.
            LoadHelpshiftGed();
            BeginLoadingLocalization();
            // The initial sheets have to be present before player creation and FTUE setup.
            yield return LoadInitialGed();
            // The bundle collection is loaded before player setup, so the initial scene and
            // download steps can look up bundles.
            yield return LoadAssetBundleCollection();
            // For a new player this step also loads the create-player sheets and creates the
            // player.
            yield return InitializePrimaryModelAndPlayerInfo();
            // FTUE state must be set before BeginInitialSceneLoad, which branches on
            // ShouldPlayFTUE and the current step.
            yield return SetFtueSteps();
            // Online this opens the download popup; _initialAssetsLoaded is set only when the
            // download finishes.
            BeginLoadingInitialAssets();
            // Started without waiting so the first scene can begin loading in parallel; its
            // coroutines wait on IsReadyToEnter, so scene activation still waits for the rest of
            // this sequence.
            StartCoroutine(BeginInitialSceneLoad());
            // The rest of the sheets load while the initial scene is prepared.
            yield return LoadRemainingGed();

            // Existing players have not loaded the create-player sheets yet, while a new player
            // already did in InitializePrimaryModelAndPlayerInfo.
            if (!_createPlayerGedLoaded)
            {
                yield return LoadGedForCreatePlayer();
            }
            // Not awaited; it only warns if the shop config turns out empty.
            LoadShopConfig();

            // The platform inbox subscription and the game inbox come before the guild, because
            // GuildController is built with InboxController.
            SubscribeToPlatformInbox();
            InitializeGameInbox();
            // Starts a coroutine that processes guild join-request responses through the inbox.
            InitializeGuild();

            // Online, loading does not finish until the secondary-authentication prompt flag is
            // set; offline this returns at once.
            yield return BeginSecondaryAuthentication();

            LoadSocialMissions();
            LoadLeaderboard();
            SetAudioSettings();
            // From here IsReadyToEnter can become true, once initial assets and localization have
            // also finished.
            UpdateLoadingStep("ReadyToEnter");
            _readyToEnter = true;
            /**
         * Now we are ready for the secondary authenticator
         * */
            SecondaryAuthenticatorLoginPromptDone = false;

            // Runs after loading so the remaining bundles download in the background; the
            // coroutine waits for readiness itself.
            StartCoroutine(DownloadAdditionalAssets());
        }

        /// <summary>
        /// Online, the download popup opens and its open callback starts the download; offline
        /// there is nothing to download, so the flag is set at once.
        /// </summary>
        private void BeginLoadingInitialAssets()
        {
            UpdateLoadingStep("LoadInitialAssets");
            if (!BuildConfiguration.Active.OfflineMode)
            {
                SingletonMonoBehaviour<PopupManager>.Instance.Open<DownloadPopup>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive, OnDownloadInitialAssets);
            }
            else
            {
                _initialAssetsLoaded = true;
            }
        }

        /// <summary>
        /// Popup open callback; hands the work to a coroutine so it can wait for the end of the
        /// frame.
        /// </summary>
        private void OnDownloadInitialAssets(DownloadPopup popup)
        {
            StartCoroutine(OnDownloadInitialAssetsCoroutine(popup));
        }

        /// <summary>
        /// Starts the initial download one frame end after the popup opens, then marks assets
        /// loaded and preloads the instances that came down as initial.
        /// </summary>
        private IEnumerator OnDownloadInitialAssetsCoroutine(DownloadPopup popup)
        {
            // Delays the download call until the end of the current frame, after the popup has
            // been rendered.
            yield return new WaitForEndOfFrame();

            // Both steps run in the completion callback, so IsReadyToEnter cannot turn true before
            // the initial bundles are present.
            popup.DownloadInitialAssets(() =>
            {
                _initialAssetsLoaded = true;
                AssetHolder<AssetHolderBundleSettings>.Instance.PreloadInstancesDownloadedAsInitial();
            });
        }

        /// <summary>
        /// Waits for readiness, then downloads every remaining bundle when anything is left, and
        /// records the start time, size and duration as analytics events.
        /// </summary>
        private IEnumerator DownloadAdditionalAssets()
        {
            while (!IsReadyToEnter())
            {
                yield return null;
            }

            bool downloaded = false;

            var startTime = Time.realtimeSinceStartup;
            // A size of zero means nothing is left to fetch and the method ends without events.
            long downloadSize = AssetBundleManager.Instance.GetDownloadSizeForAllAssets();
            Debug.LogWarningFormat("Download assets: {0}", downloadSize);
            // For example a start at 12.0 s and completion at 42.5 s give a Duration of 30.5 s.
            if (downloadSize > 0)
            {
                ClientAnalyticsManager.Instance
                    .CreateEvent("AdditionalDownloadStarted")
                        .AddProperty("StartTime", startTime)
                        .AddProperty("DownloadSize", downloadSize);

                // Only the first callback, the completion one, changes state; the loop below waits
                // for it.
                AssetBundleManager.Instance.DownloadAllAssetBundles(
                    () =>
                    {
                        downloaded = true;
                    },
                    x => { },
                    y => { }
                );

                while (!downloaded)
                {
                    yield return null;
                }
                ClientAnalyticsManager.Instance
                    .CreateEvent("AdditionalAssetsDownloaded")
                        .AddProperty("EndTime", Time.realtimeSinceStartup)
                        .AddProperty("Duration", Time.realtimeSinceStartup - startTime);
            }
        }

        /// <summary>
        /// ForceKeepOpen holds the update popup on screen, and its button opens _storeUrl.
        /// </summary>
        private void ShowUpdateAppPopup()
        {
            var callBack = new Action(() =>
            {
                Application.OpenURL(_storeUrl);
            });

            SingletonMonoBehaviour<PopupManager>.Instance.Open<UpdateAppPopup>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive |
                PopupManager.OpenFlags.ForceKeepOpen, popup =>
            {
                popup.Show(callBack);
            });
        }

        /// <summary>
        /// Chooses the reaction by status type first and then by severity. Maintenance and host
        /// maintenance show a localized popup, with Reload as the button for the error cases. An
        /// account restore also clears _readyToEnter, so nothing enters a scene until the reload.
        /// Any other error-severity status marks the pipeline inactive and shows the raw server
        /// message, and other non-error statuses get no reaction.
        /// </summary>
        private void ServerStatusCallback(ServerStatus status)
        {
            // The popup opened here keeps ForceKeepOpen, and ShouldUpdateApp stays set for other
            // code to read.
            if (status.Type == ServerStatusKind.UpgradeVersion)
            {
                ShouldUpdateApp = true;
                ShowUpdateAppPopup();
            }
            else if (status.Type == ServerStatusKind.Maintenance)
            {
                // Error-severity maintenance offers Reload as its button; warning-severity
                // maintenance only announces upcoming maintenance and closes with OK.
                if (status.Severity == ServerStatusSeverity.Error)
                {
                    Logger.LogError("Server error " + status.Type + " " + status.Message);

                    string relativeTime = UXHelpers.FormatTime(status.RelativeTime);
                    // An empty formatted time becomes "0", so the localized message always gets a
                    // value to insert.
                    if (string.IsNullOrEmpty(relativeTime))
                    {
                        relativeTime = "0";
                    }

                    var message = Localization.Instance.GetText("LOC_UI_SERVER_STATUS_MAINTENANCE_MESSAGE", relativeTime);
                    var reloadText = Localization.Instance.GetText("LOC_UI_NETWORK_ERROR_RELOAD");
                    SingletonMonoBehaviour<PopupManager>.Instance.Open<NotificationPopup>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive,
                        popup =>
                        {
                            popup.Init(status.Type.ToString(), message,
                                reloadText, Reload, null
                            );
                        }
                    );
                }
                else
                {
                    Logger.LogWarning("Server warning " + status.Type + " " + status.Message);
                    string relativeTime = UXHelpers.FormatTime(status.RelativeTime);
                    if (string.IsNullOrEmpty(relativeTime))
                    {
                        relativeTime = "0";
                    }

                    var message = Localization.Instance.GetText("LOC_UI_SERVER_STATUS_MAINTENANCE_COMING_MESSAGE", relativeTime);
                    var buttonText = Localization.Instance.GetText("LOC_OK");
                    SingletonMonoBehaviour<PopupManager>.Instance.Open<NotificationPopup>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive,
                        popup =>
                        {
                            popup.Init(status.Type.ToString(), message,
                                buttonText, (yes) => { SingletonMonoBehaviour<PopupManager>.Instance.Close<NotificationPopup>(); }, null
                            );
                        }
                    );
                }
            }
            else if (status.Type == ServerStatusKind.HostMaintenance)
            {
                Logger.LogError("Server error " + status.Type + " " + status.Message);

                var title = Localization.Instance.GetText("LOC_UI_SERVER_STATUS_HOST_MAINTENANCE_TITLE");
                var message = Localization.Instance.GetText("LOC_UI_SERVER_STATUS_HOST_MAINTENANCE_MESSAGE");
                var reloadText = Localization.Instance.GetText("LOC_UI_NETWORK_ERROR_RELOAD");

                SingletonMonoBehaviour<PopupManager>.Instance.Open<NotificationPopup>(PopupManager.OpenFlags.Additive,
                    popup =>
                    {
                        popup.Init(title, message,
                            reloadText, Reload, null
                        );
                    }
                );
            }
            else if (status.Type == ServerStatusKind.AccountRestore)
            {
                // Clearing this makes IsReadyToEnter false again, which stops pending scene loads
                // from activating.
                _readyToEnter = false;

                Logger.LogError("Server status " + status.Type + " " + status.Message);

                var title = Localization.Instance.GetText("LOC_UI_GAME_RESTORED_TITLE");
                var message = Localization.Instance.GetText("LOC_UI_GAME_RESTORED_BODY");
                var reloadText = Localization.Instance.GetText("LOC_UI_NETWORK_ERROR_RELOAD");

                SingletonMonoBehaviour<PopupManager>.Instance.Open<NotificationPopup>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive | PopupManager.OpenFlags.PauseGame,
                    popup =>
                    {
                        popup.Init(title, message,
                            reloadText, Reload, null
                        );
                    }
                );
            }
            else if (status.Severity == ServerStatusSeverity.Error)
            {
                // Unlike the typed branches above, this general error branch also marks the
                // pipeline inactive before offering Reload.
                PipelineActive = false;

                Logger.LogError("Server error " + status.Type + " " + status.Message);

                var reloadText = Localization.Instance.GetText("LOC_UI_NETWORK_ERROR_RELOAD");

                SingletonMonoBehaviour<PopupManager>.Instance.Open<NotificationPopup>(PopupManager.OpenFlags.Additive,
                    popup =>
                    {
                        popup.Init(status.Type.ToString(), status.Message,
                            reloadText, Reload, null
                        );
                    }
                );
            }
        }

        // Ged loader
        private IEnumerator LoadInitialGed()
        {
            // Sets the shared countdown to the batch size before any request goes out, so no early
            // callback can drive it below the real remaining count.
            _gedSheetsToLoad = INITIAL_GED_SHEETS.Length;

            for (int i = 0; i < INITIAL_GED_SHEETS.Length; i++)
            {
                Pipeline.LoadContent("BinaryGed", INITIAL_GED_SHEETS[i], true, OnGEDLoad);
            }

            while (_gedSheetsToLoad > 0)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Waits for the bundle collection; a null result is only logged, and loading goes on
        /// without a collection in AssetBundleManager.
        /// </summary>
        private IEnumerator LoadAssetBundleCollection()
        {
            var wait = true;
            AssetBundleContentHelper.LoadCollection(Pipeline, (collection) =>
            {
                // The flag below is cleared on both paths, so the wait ends even when the
                // collection failed.
                if (collection != null)
                {
                    AssetBundleManager.Instance.LoadCollection(collection);
                }
                else
                {
                    Debug.LogError("Failed to load AssetBundleCollection");
                }
                wait = false;
            });

            while (wait)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Loads the sheets a new player needs; it copies the array into a list and uses the shared
        /// countdown the same way LoadInitialGed does.
        /// </summary>
        private IEnumerator LoadGedForCreatePlayer()
        {
            List<string> gedsToLoad = new List<string>(CREATE_PLAYER_GED_SHEETS);
            _gedSheetsToLoad = gedsToLoad.Count;

            UpdateLoadingStep("LoadGedForCreatePlayer");
            for (int i = 0; i < gedsToLoad.Count; i++)
            {
                Pipeline.LoadContent("BinaryGed", gedsToLoad[i], true, OnGEDLoad);
            }

            while (_gedSheetsToLoad > 0)
            {
                yield return null;
            }

            // Set only after every sheet arrived; for a new player this happens during
            // InitializePrimaryModelAndPlayerInfo, so LoadGame skips the second load.
            _createPlayerGedLoaded = true;
        }

        /// <summary>
        /// Loads the GED_SHEETS batch with the same countdown; LoadGame yields on it before
        /// checking the create-player sheets, so the two batches never overlap.
        /// </summary>
        private IEnumerator LoadRemainingGed()
        {
            List<string> gedsToLoad = new List<string>(GED_SHEETS);
            _gedSheetsToLoad = gedsToLoad.Count;

            UpdateLoadingStep("LoadRemainingGed");
            for (int i = 0; i < gedsToLoad.Count; i++)
            {
                Pipeline.LoadContent("BinaryGed", gedsToLoad[i], true, OnGEDLoad);
            }

            while (_gedSheetsToLoad > 0)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Fire-and-forget load; a null config, null page list or zero pages only logs a warning,
        /// and nothing waits on it.
        /// </summary>
        private void LoadShopConfig()
        {
            Pipeline.LoadContent<ShopConfig>("ShopConfig", true, (content) =>
                {
                    if (content == null || content.ShopPages == null || content.ShopPages.Count == 0)
                    {
                        Debug.LogWarning("No shop content found in your current version");
                    }
                });
        }

        /// <summary>
        /// Shared completion callback for every sheet batch: it logs the loaded content's type and
        /// counts one sheet done. The content must be non-null, since GetType is called on it.
        /// </summary>
        private void OnGEDLoad(object o)
        {
            Debug.Log(o.GetType());
            _gedSheetsToLoad--;
        }

        /// <summary>
        /// Picks the first scene. After or outside the FTUE, an unfinished non-debug combat is
        /// resumed if it reached CombatReady and is cleared otherwise. Debug-menu builds then wait
        /// for readiness and follow the stored FTUEChoice or ask for one. Other builds clear any
        /// FTUE combat and go to the retirement scene or the first location.
        /// </summary>
        private IEnumerator BeginInitialSceneLoad()
        {
            UpdateLoadingStep("BeginInitialSceneLoad");

            // The combat shortcut applies only when the FTUE is off or already complete; during an
            // unfinished FTUE the code falls through to the FTUE handling below.
            if (!SingletonMonoBehaviour<FTUEManager>.Instance.ShouldPlayFTUE || SingletonMonoBehaviour<FTUEManager>.Instance.IsFTUEComplete())
            {
                // Debug battles are excluded from resuming even when a combat model exists.
                if (PegasusModel.Combat != null && PegasusModel.CurrentBattleType != PegasusModel.CombatMissionType.Debug)
                {
                    // FindIndex returns -1 when no action has type CombatReady; for example
                    // actions [Attack, CombatReady] give 1, so the combat resumes.
                    var firstAction = PegasusModel.Combat.TurnActions.FindIndex(item => item.Type.Equals(CombatModel.ActionType.CombatReady));
                    if (firstAction >= 0)
                    {
                        CombatVisualization.resume = true;
                        StartCoroutine(LoadCombat());
                    }
                    else
                    {
                        Pipeline.ExecuteCommand(new ClearCombatCommand(PegasusModel));
                        GoToFirstLocation();
                    }
                    _updateOnlineState = true;
                    yield break;
                }
            }

            // Debug builds wait for full readiness here because the FTUE choice popup and the
            // commands below need the loaded state.
            if (BuildConfiguration.Active.ShowDebugMenu)
            {
                while (!IsReadyToEnter())
                {
                    yield return null;
                }

                // Without a stored FTUEChoice the player is asked through FTUEDebugPopup; a stored
                // "Play" forces the FTUE on, any other stored value turns it off.
                if (!PlayerPrefs.HasKey("FTUEChoice"))
                {
                    SingletonMonoBehaviour<PopupManager>.Instance.Open<FTUEDebugPopup>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive);
                }
                else
                {
                    Pipeline.ExecuteCommand(new ClearCombatCommand(PegasusModel));
                    if (string.Equals(PlayerPrefs.GetString("FTUEChoice"), "Play"))
                    {
                        SingletonMonoBehaviour<FTUEManager>.Instance.SetShouldPlayFTUE(true);
                        GoToRetirementSceneOrFirstLocation();
                    }
                    else
                    {
                        SingletonMonoBehaviour<FTUEManager>.Instance.SetShouldPlayFTUE(false);
                        GoToFirstLocation();
                    }
                }
            }
            else
            {
                // An unfinished FTUE starts without a leftover combat.
                if (SingletonMonoBehaviour<FTUEManager>.Instance.ShouldPlayFTUE && !SingletonMonoBehaviour<FTUEManager>.Instance.IsFTUEComplete())
                {
                    if (PegasusModel.Combat != null)
                    {
                        Pipeline.ExecuteCommand(new ClearCombatCommand(PegasusModel));
                    }
                }

                GoToRetirementSceneOrFirstLocation();
            }

            // Online pings in Update begin once a first destination has been chosen.
            _updateOnlineState = true;
        }

        /// <summary>
        /// Sets up the notification helper and then the gacha notifications, recording its own
        /// loading step first.
        /// </summary>
        private void SetNotifications()
        {
            UpdateLoadingStep("SetNotifications");
            NotificationHelper.Init(false);
            SetGachaNotifications();
        }

        /// <summary>
        /// Reads the stored music and effects settings, where 0 means muted and a missing key
        /// defaults to 1, unmuted.
        /// </summary>
        private void SetAudioSettings()
        {
            UpdateLoadingStep("SetAudioSettings");
            AudioManager audioManager = AudioManager.Instance;
            // For example a stored MusicKey value of 0 mutes "MusicVolume", while a value of 1 or
            // no key leaves it audible.
            audioManager.SetMute("MusicVolume", PlayerPrefs.GetInt(NGPlayerPrefs.S_MusicKey, 1) == 0);
            audioManager.SetMute("SFXVolume", PlayerPrefs.GetInt(NGPlayerPrefs.S_EffectsKey, 1) == 0);
        }

        /// <summary>
        /// Uses the leaderboard name from the first ConfigList entry; the list comes from the
        /// initial batch and must hold at least one entry.
        /// </summary>
        private void LoadLeaderboard()
        {
            UpdateLoadingStep("LoadLeaderboard");
            // ConfigListGed is the same key used when the initial sheets were loaded.
            ConfigList list = Pipeline.ContentManager.GetContent<ConfigList>(ConfigListGed);
            var config = list[0];

            if (!BuildConfiguration.Active.OfflineMode)
            {
                LeaderboardController.LoadSharedLeaderboard(config.LeaderboardName);
            }
        }

        /// <summary>
        /// Online only; once the social missions model loads, the controller loads the current
        /// underfire missions from it.
        /// </summary>
        private void LoadSocialMissions()
        {
            UpdateLoadingStep("LoadSocialMissions");
            if (!BuildConfiguration.Active.OfflineMode)
            {
                this.SubscribeToModelLoading(PegasusModel.SocialMissonsModelDynamic, (model) =>
                    {
                        SocialMissionsController.LoadCurrentUnderfireMissions(model);
                    });
            }
        }

        /// <summary>
        /// Needs the player, the pipeline and InboxController, which is why InitializeGameInbox
        /// runs just before it in LoadGame.
        /// </summary>
        private void InitializeGuild()
        {
            UpdateLoadingStep("InitializeGuild");
            // The inbox controller is handed over so guild actions can use the inbox.
            GuildController = new GuildController(PegasusModel.Player, Pipeline, InboxController);
            GuildController.Init();
            // The join-request coroutine is started on this object, so StopAllCoroutines in Awake
            // ends it on reload.
            StartCoroutine(InboxController.CoProcessJoinRequestResponses(GuildController));
        }

        /*
         * We should ask for Secondary authenticator login before jump to the initial scene
         */
        private IEnumerator BeginSecondaryAuthentication()
        {
            // Offline builds skip secondary authentication entirely; online the wait below ends
            // only when SecondaryAuthenticatorLoginPromptDone becomes true.
            if (!BuildConfiguration.Active.OfflineMode)
            {
                InitializeSecondaryAuthenticator();
                while (!SecondaryAuthenticatorLoginPromptDone)
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Builds the controller with PlayerInfoController, which
        /// InitializePrimaryModelAndPlayerInfo created earlier in LoadGame.
        /// </summary>
        private void InitializeSecondaryAuthenticator()
        {
            UpdateLoadingStep("InitializeSecondaryAuthenticator");
            // A new controller is built on every LoadGame run, replacing the one from before a
            // reload.
            SecondaryAuthenticatorController = new SecondaryAuthenticatorController(Pipeline, PlayerInfoController);
            /**
             * if we don't do the auto login we should show the popup to ask the user
             * if they want to link an account or create a new number
             */
            if (!SecondaryAuthenticatorController.AutoLogin())
            {
                SecondaryAuthenticatorController.AskLogin();
            }
        }

        /// <summary>
        /// Each time an inbox loads, the player's discovery info gets that inbox id.
        /// </summary>
        private void InitializeGameInbox()
        {
            UpdateLoadingStep("InitializeGameInbox");
            InboxController = new InboxController(Pipeline, PegasusModel.Player);
            // The handler captures PlayerInfoController, which exists by now because player setup
            // runs earlier in LoadGame.
            InboxController.InboxLoaded += (id, inbox) =>
            {
                PlayerInfoController.UpdatePlayerInfo(
                    (info) => { info.InboxId = id; },
                    true
                );
            };
        }

        /// <summary>
        /// Adds a handler that checks every executed command; a ClearBattleSupportCommand is
        /// treated as a forced disconnect, which ErrorCallback answers with Reload. Then the inbox
        /// subscription command is sent.
        /// </summary>
        private void SubscribeToPlatformInbox()
        {
            UpdateLoadingStep("SubscribeToPlatformInbox");
            // The handler is added to the current pipeline; a reload builds a new pipeline in
            // Awake.
            Pipeline.OnCommandExecuted += (command) =>
            {
                if (command.GetType() == typeof(ClearBattleSupportCommand))
                {
                    ErrorCallback(SdkTransportError.ForcedDisconnect, "ClearBattleSupportCommand");
                }
            };

            Pipeline.ExecuteCommand(new SubscribeInboxCommand());
        }

        /// <summary>
        /// Waits for the FTUE battles model and then the FTUE model, syncs the steps to the
        /// checkpoint, fills the FTUE widget maps, and sets the current step and the number of FTUE
        /// battles left.
        /// </summary>
        private IEnumerator SetFtueSteps()
        {
            UpdateLoadingStep("SetFtueSteps");
            bool done = false;
            // The nested loads make sure both models exist before anything reads them together.
            this.SubscribeToModelLoading(PegasusModel.FTUEBattlesModelDynamic, (ftueBattlesModel) =>
            {
                this.SubscribeToModelLoading(PegasusModel.FTUEModelDynamic, (model) =>
                {
                    Pipeline.ExecuteCommand(new SyncFTUEStepsToCheckpointCommand(model, PegasusModel.Cashier));
                    PopulateFTUESpecificEnabledWidgetsMap(model.GetEnabledWidgets());
                    PopulateFTUESpecificVisibleWidgetsMap(model.GetVisibleWidgets());
                    SingletonMonoBehaviour<FTUEManager>.Instance.SetCurrentFTUEStep(model.GetNextFTUEStep());
                    // Remaining battles equal total minus completed, for example 5 battles with 2
                    // completed give 3.
                    SingletonMonoBehaviour<FTUEManager>.Instance.SetRemainingFTUEBattles(ftueBattlesModel.FTUEBattles.Count - ftueBattlesModel.GetCompletedFTUEBattlesCount());
                    done = true;
                });
            });

            while (!done)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Copies each scene name's visible-widget list into FTUEManager one entry at a time; empty
        /// lists are skipped. For example {X: [a, b]} makes two calls, one for a and one for b.
        /// </summary>
        private void PopulateFTUESpecificVisibleWidgetsMap(Dictionary<string, List<string>> dict)
        {
            if (dict.Count > 0)
            {
                foreach (KeyValuePair<string, List<string>> item in dict)
                {
                    if (item.Value.Count <= 0)
                    {
                        continue;
                    }
                    for (int j = 0; j < item.Value.Count; j++)
                    {
                        FTUEManager.Instance.SetValueInSceneNameToVisibleWidgetsMap(item.Key, item.Value[j]);
                    }
                }
            }
        }

        /// <summary>
        /// Same copy for enabled widgets, into FTUEManager's enabled-widgets map.
        /// </summary>
        private void PopulateFTUESpecificEnabledWidgetsMap(Dictionary<string, List<string>> dict)
        {
            if (dict.Count > 0)
            {
                foreach (KeyValuePair<string, List<string>> item in dict)
                {
                    if (item.Value.Count <= 0)
                    {
                        continue;
                    }
                    for (int j = 0; j < item.Value.Count; j++)
                    {
                        FTUEManager.Instance.SetValueInSceneNameToEnabledWidgetsMap(item.Key, item.Value[j]);
                    }
                }
            }
        }

        /// <summary>
        /// Creates PlayerInfoController, then branches on whether the session already has a player.
        /// A new player gets the create-player sheets, a CreatePlayerCommand and a saved default
        /// discovery entry. An existing player queries its own info, clears consumed rewards and
        /// fetches FTUE steps and battles. Both paths end by hooking XP changes.
        /// </summary>
        private IEnumerator InitializePrimaryModelAndPlayerInfo()
        {
            UpdateLoadingStep("InitializePrimaryModelAndPlayerInfo");
            PlayerInfoController = new PlayerInfoController(Pipeline);

            // Check if the player exists
            if (PegasusModel.Player == null)
            {
                // CreatePlayerCommand needs the create-player sheets, so they load before the try
                // block.
                yield return LoadGedForCreatePlayer();

                try
                {
                    Pipeline.ExecuteCommand(new CreatePlayerCommand(PegasusModel));

                    // The discovery entry is built from the pipeline's public id, the new player's
                    // name and the first character in the inventory as leader, so the inventory
                    // must hold at least one character after creation.
                    var newPlayerInfo = PlayerInfoController.CreateDefaultPlayerInfoDiscovery();
                    newPlayerInfo.PlayerId = Pipeline.PublicId;
                    newPlayerInfo.PlayerName = PegasusModel.Player.Name;
                    // Inventory[0] is taken as the leader, so this step depends on
                    // CreatePlayerCommand filling the inventory.
                    newPlayerInfo.LeaderCharacterId = PegasusModel.CharacterInventoryDynamic.Ref.Inventory[0].Id;

                    PlayerInfoController.CacheOwnInfo(newPlayerInfo);
                    Pipeline.ExecuteCommand(new SavePlayerInfoCommand(newPlayerInfo));
                }
                catch (Exception e)
                {
                    // A failure is shown in the loading text, and loading stops. The XP
                    // subscription below needs a non-null Player.
                    _loadingState = "Failed to create a new player\n" + e.Message + "\n" + e.StackTrace;
                    StopAllCoroutines();
                    yield break;
                }
            }
            else
            {
                // The fetch commands below run only when each FTUE model has loaded.
                PlayerInfoController.QueryPlayersOwnInfo();
                Pipeline.ExecuteCommand(new ClearConsumedRewardsCommand(PegasusModel.Cashier));

                this.SubscribeToModelLoading(PegasusModel.FTUEModelDynamic, (model) =>
                {
                    Pipeline.ExecuteCommand(new FetchFTUEStepsCommand(model));
                });

                this.SubscribeToModelLoading(PegasusModel.FTUEBattlesModelDynamic, (model) =>
                {
                    Pipeline.ExecuteCommand(new FetchFTUEBattlesCommand(model, PegasusModel.Cashier));
                });
            }

            // OnXpChanged pushes level changes into the player's discovery info.
            PegasusModel.Player.OnXPChanged += OnXpChanged;
        }

        /// <summary>
        /// FTUEManager decides between the retirement scene and the first location.
        /// </summary>
        public void GoToRetirementSceneOrFirstLocation()
        {
            if (SingletonMonoBehaviour<FTUEManager>.Instance.ShouldShowRetirementScene())
            {
                StartCoroutine(LoadRetirementScene());
            }
            else
            {
                GoToFirstLocation();
            }
        }

        /// <summary>
        /// Loads the retirement scene asynchronously only after full readiness.
        /// </summary>
        private IEnumerator LoadRetirementScene()
        {
            while (!IsReadyToEnter())
            {
                yield return null;
            }

            UpdateLoadingStep("LoadRetirementScene");
            SceneManager.LoadSceneAsync("RetirementScene");
        }

        /// <summary>
        /// Makes sure the current battle scene's bundles are present, downloading them if needed.
        /// It then loads that scene in Single mode and Combat_Logic additively, both held back
        /// until IsReadyToEnter. The battle scene is activated first and awaited; Combat_Logic
        /// follows, since a Single-mode activation after it would unload it.
        /// </summary>
        private IEnumerator LoadCombat()
        {
            UpdateLoadingStep("LoadCombat", PegasusModel.CurrentBattleScene);

            // A failed download goes to ErrorCallback as an Unknown error, which logs out and
            // shows the reload popup, and the combat load stops.
            if (!AssetBundleManager.Instance.HasAssetBundlesForAsset(PegasusModel.CurrentBattleScene))
            {
                bool downloading = true;
                bool downloadFailed = false;

                AssetBundleManager.Instance.DownloadAssetBundlesForAsset(PegasusModel.CurrentBattleScene,
                    () => { downloading = false; },
                    error => { downloadFailed = true; downloading = false; },
                    progress => { }
                );

                while (downloading)
                {
                    yield return null;
                }

                // Both callbacks clear downloading, so the flag records which one ended the wait.
                if (downloadFailed)
                {
                    ErrorCallback(SdkTransportError.Unknown, "Error downloading asset bundle");
                    yield break;
                }
            }

            // Both loads start at once so they can load in the background, but neither activates
            // yet.
            var combatLoadingScreenAndBackground = AssetBundleManager.Instance.LoadSceneAsync(PegasusModel.CurrentBattleScene, LoadSceneMode.Single);
            var combatLevel = SceneManager.LoadSceneAsync("Combat_Logic", LoadSceneMode.Additive);

            // With activation disabled, an async load holds near completion until the flag is set
            // again.
            combatLoadingScreenAndBackground.allowSceneActivation = false;
            combatLevel.allowSceneActivation = false;

            while (!IsReadyToEnter())
            {
                yield return null;
            }

            // The battle scene activates and is awaited before Combat_Logic, so the Single load
            // cannot unload the additive scene.
            combatLoadingScreenAndBackground.allowSceneActivation = true;
            while (!combatLoadingScreenAndBackground.isDone)
            {
                yield return null;
            }

            combatLevel.allowSceneActivation = true;
        }

        /// <summary>
        /// A player without a set name picks a character in PlayerCharacterSelectionPopup first;
        /// the location loads from that popup's completion callback.
        /// </summary>
        public void GoToFirstLocation()
        {
            if (!PegasusModel.Player.IsNameSetted)
            {
                SingletonMonoBehaviour<PopupManager>.Instance.Open<PlayerCharacterSelectionPopup>(popup =>
                {
                    popup.Init(() =>
                    {
                        LoadScene();
                    });
                });
            }
            else
            {
                LoadScene();
            }
        }

        /// <summary>
        /// Waits for the location model, finds the map location with the current id, opens the
        /// loading screen and asks TransitionManager to load the initial scenes.
        /// </summary>
        private void LoadScene()
        {
            this.SubscribeToModelLoading(PegasusModel.LocationModelDynamic, (model) =>
            {
                var mapLocations = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<MapLocationsList>("BinaryGed/MapLocationsList");

                var sceneName = mapLocations.Find(item => item.Id == model.CurrentLocationId).LocationScene;
                UpdateLoadingStep("GoToFirstLocation", model.CurrentLocationId);

                SingletonMonoBehaviour<PopupManager>.Instance.Open<LoadingScreen>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive);
                // IsReadyToEnter is passed as the readiness check, so the transition gets the same
                // gate as the other scene-entry coroutines.
                TransitionManager.LoadInitialScenes(model.CurrentLocationId, IsReadyToEnter);
            });
        }

        /// <summary>
        /// Needs LoadGame finished, initial assets present and localization loaded, and is false
        /// whenever a restart is pending. It also updates the loading label with what it is waiting
        /// for.
        /// </summary>
        bool IsReadyToEnter()
        {
            if (GameWillRestart)
            {
                return false;
            }

            if (_readyToEnter)
            {
                // Polling coroutines call this every frame, but UpdateLoadingStep ignores a repeat
                // of the last step, so each waiting label is reported once per change.
                if (!_initialAssetsLoaded && !_localizationLoaded)
                {
                    UpdateLoadingStep("WaitingForAssetsAndLocalization");
                }
                else if (!_initialAssetsLoaded)
                {
                    UpdateLoadingStep("WaitingForAssets");
                }
                else if (!_localizationLoaded)
                {
                    UpdateLoadingStep("WaitingForLocalization");
                }
            }

            // For example, ready and localized but assets still downloading gives
            // "WaitingForAssets" and returns false.
            return _readyToEnter && _initialAssetsLoaded && _localizationLoaded;
        }

        /// <summary>
        /// Runs only when the FTUE model says the retirement scene should show; it reports
        /// completion to the secondary authenticator online, marks the current step complete and
        /// advances to the next step.
        /// </summary>
        public void MarkFTUERetirementDone()
        {
            this.SubscribeToModelLoading(PegasusModel.FTUEModelDynamic, model =>
            {
                if (model.ShouldShowRetirementScene())
                {
                    if (!BuildConfiguration.Active.OfflineMode)
                    {
                        SecondaryAuthenticatorController.ReportFTUERetirementCompleted();
                    }
                    Pipeline.ExecuteCommand(new MarkFTUEStepCompleteCommand(model, PegasusModel.Combat, SingletonMonoBehaviour<FTUEManager>.Instance.CurrentFTUEStep.Id));
                    SingletonMonoBehaviour<FTUEManager>.Instance.SetCurrentFTUEStep(model.GetNextFTUEStep());
                }
            });
        }

        /// <summary>
        /// Refreshes the player's LastOnlineTime once per interval while pings are on and the
        /// player's own discovery info is known.
        /// </summary>
        public void Update()
        {
            // Periodic online ping
            if (PlayerInfoController != null &&
                Pipeline != null &&
                _updateOnlineState &&
                PlayerInfoController.GetOwnDiscoveryInfo() != null &&
                _lastOnlineUpdate + _onlineUpdateInterval < Pipeline.Time)
            {
                // For example, a ping at Pipeline.Time 1,000,000 stores that value, and the next
                // ping waits until Pipeline.Time passes 1,060,000.
                _lastOnlineUpdate = Pipeline.Time;

                PlayerInfoController.UpdatePlayerInfo(
                    (info) => { info.LastOnlineTime = Pipeline.Time; },
                    true
                );
            }
        }

        /// <summary>
        /// Subscribes the one-time language handler, then applies the saved preferred language,
        /// with the default language when none is saved.
        /// </summary>
        public void BeginLoadingLocalization()
        {
            UpdateLoadingStep("InitializeLocalization");

            QuareTor.Sdk.UX.Globalization.Localization.Instance.OnLanguageChanged += OnLanguageChanged;

            // The default is used when the key is missing, so UpdateLanguage receives that default
            // rather than an empty id.
            string currentLanguage = PlayerPrefs.GetString("PreferredLanguage", QuareTor.Sdk.UX.Globalization.Localization.DefaultLanguage);
            UpdateLanguage(currentLanguage);
        }

        /// <summary>
        /// Marks localization loaded on the first language change and unsubscribes itself, so later
        /// changes do not touch the loading flag.
        /// </summary>
        void OnLanguageChanged(string newLanguageID)
        {
            _localizationLoaded = true;
            QuareTor.Sdk.UX.Globalization.Localization.Instance.OnLanguageChanged -= OnLanguageChanged;
        }

        /// <summary>
        /// An empty id falls back to the language in PegasusModel settings, which needs the model
        /// to be loaded; the chosen language is saved to PlayerPrefs before the switch.
        /// </summary>
        public void UpdateLanguage(string id = "")
        {
            // With id "", the settings value is used and then saved as PreferredLanguage too.
            string currentLanguage = string.IsNullOrEmpty(id) ? PegasusModel.Settings.CurrentLanguage : id;
            PlayerPrefs.SetString("PreferredLanguage", currentLanguage);
            UX.Localization.Instance.ChangeLanguage(currentLanguage);
            UX.Localization.Instance.OnLocalizationLanguageChangedCallback(currentLanguage);
        }

        /// <summary>
        /// Hands the model reference and callback to Pipeline.LoadModel; the callback receives the
        /// loaded model.
        /// </summary>
        public void SubscribeToModelLoading<T>(ModelRef<T> modelToLoad, Action<T> callback) where T : Brivatec.Sdk.Model
        {
            Pipeline.LoadModel(modelToLoad, callback);
        }

        /// <summary>
        /// Returns to the current location scene through a coroutine on this object.
        /// </summary>
        public void ReturnToStreet()
        {
            StartCoroutine(LoadStreet());
        }

        /// <summary>
        /// Sends a battery analytics event, sets the loading text and works out the scene for the
        /// current location. An unnamed player goes through character selection first; named
        /// players see the loading screen at once.
        /// </summary>
        private IEnumerator LoadStreet()
        {
            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new BatteryLevelAnalyticsCommand(DeviceInfoHelper.GetBatteryLevel()));
            SingletonMonoBehaviour<GameManager>.Instance.SetLoadingState("Returning...");
            // Only named players get the loading screen here; for unnamed players it opens after
            // the character has been selected.
            if (PegasusModel.Player.IsNameSetted)
            {
                SingletonMonoBehaviour<PopupManager>.Instance.Open<LoadingScreen>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive);
            }

            bool sceneNameLoaded = false;
            string scene = string.Empty;
            string locationId = string.Empty;

            // The flag below is set inside nested callbacks, so the loop waits for both the
            // selection popup and the location model.
            if (!PegasusModel.Player.IsNameSetted)
            {
                SingletonMonoBehaviour<PopupManager>.Instance.Open<PlayerCharacterSelectionPopup>(popup =>
                {
                    popup.Init(() =>
                    {
                        this.SubscribeToModelLoading(PegasusModel.LocationModelDynamic, (model) =>
                        {
                            var mapLocations = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<MapLocationsList>("BinaryGed/MapLocationsList");

                            scene = mapLocations.Find(item => item.Id == model.CurrentLocationId).LocationScene;

                            _loadingState = "Loading " + Localization.Instance.GetMapLocationName(model.CurrentLocationId);
                            SingletonMonoBehaviour<PopupManager>.Instance.Open<LoadingScreen>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive);
                            sceneNameLoaded = true;
                            locationId = model.CurrentLocationId;
                        });
                    });
                });
            }
            else
            {
                this.SubscribeToModelLoading(PegasusModel.LocationModelDynamic, (model) =>
                {
                    var mapLocations = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<MapLocationsList>("BinaryGed/MapLocationsList");

                    scene = mapLocations.Find(item => item.Id == model.CurrentLocationId).LocationScene;
                    sceneNameLoaded = true;
                    locationId = model.CurrentLocationId;
                });
            }

            // Yields a frame at a time until a location id has been found.
            while (!sceneNameLoaded)
            {
                yield return null;
            }

            // The readiness check passed here returns true, so this path does not wait on
            // IsReadyToEnter.
            TransitionManager.LoadInitialScenes(locationId, () => { return true; });

            // The main camera is switched back on after the transition has been asked to load.
            MainCamera.Instance.gameObject.SetActive(true);
        }

        /// <summary>
        /// Creates the ticker once under the given parent and initializes it; later calls only
        /// reparent it. Passing false keeps its local position, rotation and scale under the new
        /// parent.
        /// </summary>
        public void SetChatTicker(GameObject position)
        {
            if (ChatTicker == null || ChatTicker.gameObject == null)
            {
                ChatTicker = Instantiate(ChatTickerPrefab, position.transform);
                ChatTicker.Init();
            }
            else
            {
                // SetParent with false keeps local transform values, so the ticker takes its usual
                // offset inside each new parent.
                ChatTicker.gameObject.transform.SetParent(position.transform, false);
            }
        }

        /// <summary>
        /// Runs the callback at once when both models are already loaded. Otherwise present models
        /// are kept in locals, and each missing one is loaded; every load callback fires the
        /// callback once all locals are set. For example, with the first model present and the
        /// second missing, the callback runs after the second load completes.
        /// </summary>
        public void SubscribeToMultipleModelLoading<T1, T2>(ModelRef<T1> modelToLoad1, ModelRef<T2> modelToLoad2, Action<T1, T2> callback) where T1 : Brivatec.Sdk.Model where T2 : Brivatec.Sdk.Model
        {
            T1 model1 = null;
            T2 model2 = null;

            // CheckModelsAreNotNull returns false on the first null.
            if (CheckModelsAreNotNull(modelToLoad1.Ref, modelToLoad2.Ref))
            {
                callback(modelToLoad1.Ref, modelToLoad2.Ref);
            }
            else
            {
                // The locals capture present models before any load callback can read them.
                if (modelToLoad1.Ref != null)
                {
                    model1 = modelToLoad1.Ref;
                }
                else
                {
                    Pipeline.LoadModel(modelToLoad1, () =>
                    {
                        model1 = modelToLoad1.Ref;
                        if (CheckModelsAreNotNull(model1, model2))
                        {
                            callback(model1, model2);
                        }
                    });
                }
                if (modelToLoad2.Ref != null)
                {
                    model2 = modelToLoad2.Ref;
                }
                else
                {
                    Pipeline.LoadModel(modelToLoad2, () =>
                    {
                        model2 = modelToLoad2.Ref;
                        if (CheckModelsAreNotNull(model1, model2))
                        {
                            callback(model1, model2);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Three-model version of the same scheme; when the third model is already present, the
        /// all-present check also runs right away.
        /// </summary>
        public void SubscribeToMultipleModelLoading<T1, T2, T3>(ModelRef<T1> modelToLoad1, ModelRef<T2> modelToLoad2, ModelRef<T3> modelToLoad3, Action<T1, T2, T3> callback)
            where T1 : Brivatec.Sdk.Model
            where T2 : Brivatec.Sdk.Model
            where T3 : Brivatec.Sdk.Model
        {
            T1 model1 = null;
            T2 model2 = null;
            T3 model3 = null;

            if (CheckModelsAreNotNull(modelToLoad1.Ref, modelToLoad2.Ref, modelToLoad3.Ref))
            {
                callback(modelToLoad1.Ref, modelToLoad2.Ref, modelToLoad3.Ref);
            }
            else
            {
                if (modelToLoad1.Ref != null)
                {
                    model1 = modelToLoad1.Ref;
                }
                else
                {
                    Pipeline.LoadModel(modelToLoad1, () =>
                    {
                        model1 = modelToLoad1.Ref;
                        if (CheckModelsAreNotNull(model1, model2, model3))
                        {
                            callback(model1, model2, model3);
                        }
                    });
                }
                if (modelToLoad2.Ref != null)
                {
                    model2 = modelToLoad2.Ref;
                }
                else
                {
                    Pipeline.LoadModel(modelToLoad2, () =>
                    {
                        model2 = modelToLoad2.Ref;
                        if (CheckModelsAreNotNull(model1, model2, model3))
                        {
                            callback(model1, model2, model3);
                        }
                    });
                }

                // By this point the first two locals are set or their loads are pending, so this
                // check can start the callback without a further load.
                if (modelToLoad3.Ref != null)
                {
                    model3 = modelToLoad3.Ref;

                    if (CheckModelsAreNotNull(model1, model2, model3))
                    {
                        callback(model1, model2, model3);
                    }
                }
                else
                {
                    Pipeline.LoadModel(modelToLoad3, () =>
                    {
                        model3 = modelToLoad3.Ref;
                        if (CheckModelsAreNotNull(model1, model2, model3))
                        {
                            callback(model1, model2, model3);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Four-model version of the same scheme, with the same immediate check after the third
        /// model.
        /// </summary>
        public void SubscribeToMultipleModelLoading<T1, T2, T3, T4>(ModelRef<T1> modelToLoad1, ModelRef<T2> modelToLoad2, ModelRef<T3> modelToLoad3, ModelRef<T4> modelToLoad4, Action<T1, T2, T3, T4> callback)
            where T1 : Brivatec.Sdk.Model
            where T2 : Brivatec.Sdk.Model
            where T3 : Brivatec.Sdk.Model
            where T4 : Brivatec.Sdk.Model
        {
            T1 model1 = null;
            T2 model2 = null;
            T3 model3 = null;
            T4 model4 = null;

            if (CheckModelsAreNotNull(modelToLoad1.Ref, modelToLoad2.Ref, modelToLoad3.Ref, modelToLoad4.Ref))
            {
                callback(modelToLoad1.Ref, modelToLoad2.Ref, modelToLoad3.Ref, modelToLoad4.Ref);
            }
            else
            {
                if (modelToLoad1.Ref != null)
                {
                    model1 = modelToLoad1.Ref;
                }
                else
                {
                    Pipeline.LoadModel(modelToLoad1, () =>
                    {
                        model1 = modelToLoad1.Ref;
                        if (CheckModelsAreNotNull(model1, model2, model3, model4))
                        {
                            callback(model1, model2, model3, model4);
                        }
                    });
                }
                if (modelToLoad2.Ref != null)
                {
                    model2 = modelToLoad2.Ref;
                }
                else
                {
                    Pipeline.LoadModel(modelToLoad2, () =>
                    {
                        model2 = modelToLoad2.Ref;
                        if (CheckModelsAreNotNull(model1, model2, model3, model4))
                        {
                            callback(model1, model2, model3, model4);
                        }
                    });
                }

                if (modelToLoad3.Ref != null)
                {
                    model3 = modelToLoad3.Ref;

                    if (CheckModelsAreNotNull(model1, model2, model3, model4))
                    {
                        callback(model1, model2, model3, model4);
                    }
                }
                else
                {
                    Pipeline.LoadModel(modelToLoad3, () =>
                    {
                        model3 = modelToLoad3.Ref;

                        if (CheckModelsAreNotNull(model1, model2, model3, model4))
                        {
                            callback(model1, model2, model3, model4);
                        }
                    });
                }

                if (modelToLoad4.Ref != null)
                {
                    model4 = modelToLoad4.Ref;
                }
                else
                {
                    Pipeline.LoadModel(modelToLoad4, () =>
                    {
                        model4 = modelToLoad4.Ref;
                        if (CheckModelsAreNotNull(model1, model2, model3, model4))
                        {
                            callback(model1, model2, model3, model4);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Waits in turn for six inventory and container models, then consumes the reward if it is
        /// still unconsumed, or logs a warning and every reward entry if not. The leaderboard gets
        /// a new team power when the character count changed, and the optional callback runs in
        /// both cases.
        /// </summary>
        public void ConsumeReward(long rewardEntryGuid, Action callback = null)
        {
            this.SubscribeToModelLoading(PegasusModel.CharacterInventoryDynamic, characterInventoryModel =>
            {
                this.SubscribeToModelLoading(PegasusModel.XpItemInventoryDynamic, xpItemInventoryModel =>
                {
                    this.SubscribeToModelLoading(PegasusModel.MemoryInventoryDynamic, memoryInventoryModel =>
                    {
                        this.SubscribeToModelLoading(PegasusModel.EvolutionMaterialsDynamic, evoMaterialContainerModel =>
                        {
                            this.SubscribeToModelLoading(PegasusModel.CaseContainerDynamic, caseContainerModel =>
                            {
                                this.SubscribeToModelLoading(PegasusModel.SoftSubscriptionsModelDynamic, softSubscriptionModel =>
                                {
                                    // The count before consumption shows whether the reward added
                                    // characters.
                                    int oldCount = PegasusModel.CharacterInventoryDynamic.Ref.Inventory.Count;

                                    // The entry must exist in Cashier, since IsConsumed is read
                                    // from it directly.
                                    if (!PegasusModel.Cashier.GetRewardEntryById(rewardEntryGuid).IsConsumed)
                                    {
                                        Pipeline.ExecuteCommand(new ConsumeRewardCommand(PegasusModel.Cashier, rewardEntryGuid, PegasusModel.CharacterInventoryDynamic.Ref, PegasusModel.XpItemInventoryDynamic.Ref, PegasusModel.MemoryInventoryDynamic.Ref,
                                            PegasusModel.EvolutionMaterialsDynamic.Ref, PegasusModel.CaseContainerDynamic.Ref, PegasusModel.Player, PegasusModel.SoftSubscriptionsModelDynamic.Ref));
                                    }
                                    else
                                    {
                                        // For an already consumed entry the warning is followed by
                                        // an indexed dump of every reward entry.
                                        _log.Warn(() => string.Format("ConsumeReward id:{0} failed. Already claimed", rewardEntryGuid));

                                        for (int i = 0; i < GameManager.Instance.PegasusModel.Cashier.RewardEntries.Count; ++i)
                                        {
                                            var item = GameManager.Instance.PegasusModel.Cashier.RewardEntries[i];
                                            UnityEngine.Debug.Log(string.Format("{0}. {1}", i, item));
                                        }
                                    }

                                    // For example 10 characters before and 11 after a character
                                    // reward triggers the leaderboard update.
                                    if (oldCount != PegasusModel.CharacterInventoryDynamic.Ref.Inventory.Count)
                                    {
                                        UpdateTeamPowerToLeaderboard();
                                    }

                                    // The callback runs whether or not the reward was consumed.
                                    if (callback != null)
                                    {
                                        callback();
                                    }
                                });
                            });
                        });
                    });
                });
            });
        }

        /// <summary>
        /// Only when a leaderboard is loaded: recomputes every character's stats and power rating,
        /// sorts the ratings from high to low, sums the top ten and submits the total as an int.
        /// </summary>
        public void UpdateTeamPowerToLeaderboard()
        {
            if (GameManager.Instance.LeaderboardController.Leaderboard != null)
            {
                List<FixedPoint> lstPowerRatings = new List<FixedPoint>();
                for (var i = 0; i < PegasusModel.CharacterInventoryDynamic.Ref.Inventory.Count; i++)
                {
                    CharacterModel cm = PegasusModel.CharacterInventoryDynamic.Ref.Inventory[i];
                    cm.UpdateStats(GameManager.Instance.Pipeline.ContentManager);
                    var pwr = cm.GetPowerRating(GameManager.Instance.Pipeline.ContentManager);
                    lstPowerRatings.Add(pwr);
                }
                // The comparer returns -1 when p1 is larger, so the list ends up in descending
                // order.
                lstPowerRatings.Sort((p1, p2) =>
                {
                    if (p1 > p2)
                        return -1;
                    else if (p1 < p2)
                        return 1;
                    else
                        return 0;
                });
                var playerScore = new FixedPoint(0);
                // Fewer than ten characters sums all of them; for example twelve ratings sum only
                // the ten highest.
                for (int i = 0; i < Mathf.Min(10, lstPowerRatings.Count); i++)
                {
                    playerScore += lstPowerRatings[i];
                }

                // The cast to int drops any fractional part of the fixed-point total.
                GameManager.Instance.Pipeline.ExecuteCommand(new AddLeaderboardScoreCommand(PegasusModel.Player, LeaderboardController.Leaderboard.LeaderboardId, (int)playerScore));
            }
        }
        /// <summary>
        /// Returns false at the first null; an empty argument list returns true.
        /// </summary>
        public bool CheckModelsAreNotNull(params Brivatec.Sdk.Model[] models)
        {
            for (int i = 0; i < models.Length; i++)
            {
                if (models[i] == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Central handler for transport errors. It sets the loading text, marks the pipeline
        /// inactive and logs out for session, command, connection and unknown errors. It shows a
        /// ForceKeepOpen popup whose button reloads, then records an analytics event and logs. A
        /// forced disconnect instead reloads at once without any popup.
        /// </summary>
        private void ErrorCallback(SdkTransportError errorType, string error)
        {
            // This text is replaced by "Login failed" text when the CreateSession branch calls
            // LoginErrorCallback.
            _loadingState = "Loading failed\n" + errorType + "\n" + error;

            PipelineActive = false;
            var body = string.Empty;
            var button = string.Empty;
            var title = string.Empty;

            // Error types not listed here skip the logout but still get the popup below.
            switch (errorType)
            {
                case SdkTransportError.CreateSession:
                    LoginErrorCallback(errorType, error);
                    Pipeline.Logout();
                    break;
                case SdkTransportError.ForcedDisconnect:
                    Reload();
                    return;
                case SdkTransportError.ExecuteCommand:
                case SdkTransportError.Connection:
                case SdkTransportError.Unknown:
                    Pipeline.Logout();
                    break;
            }

            // Built from the error type, for example "Error.Connection", and passed to the popup
            // as its last argument.
            var errorHelpshifId = "Error." + errorType.ToString();
            // Show error
            if (Localization.Instance.LocalizationsLoaded())
            {
                var titleKey = "LOC_UI_NETWORK_ERROR_TITLE";
                switch (errorType)
                {
                    case SdkTransportError.CreateSession:
                        titleKey = "LOC_UI_NETWORK_ERROR_TITLE_CREATE_SESSION";
                        break;
                    case SdkTransportError.ForcedDisconnect:
                        titleKey = "LOC_UI_NETWORK_ERROR_TITLE_FORCED_DISCONNECT";
                        return;
                    case SdkTransportError.ExecuteCommand:
                        titleKey = "LOC_UI_NETWORK_ERROR_TITLE_EXECUTE_COMMAND";
                        break;
                    case SdkTransportError.Connection:
                        titleKey = "LOC_UI_NETWORK_ERROR_TITLE_CONNECTION";
                        break;
                    case SdkTransportError.Unknown:
                        titleKey = "LOC_UI_NETWORK_ERROR_TITLE_UNKNOWN";
                        break;
                }

                title = Localization.Instance.GetText(titleKey);

                // The raw error message appears only in debug-menu builds; other builds show "-"
                // in its place.
                if (BuildConfiguration.Active.ShowDebugMenu)
                {
                    body = Localization.Instance.GetText("LOC_UI_NETWORK_ERROR_TEXT", errorType.ToString(), error);
                }
                else
                {
                    body = Localization.Instance.GetText("LOC_UI_NETWORK_ERROR_TEXT", errorType.ToString(), "-");
                }

                button = Localization.Instance.GetText("LOC_UI_NETWORK_ERROR_RELOAD");
            }
            else
            {
                title = "Connection error";
                body = "Problem connecting to server.\n" + "Error Type: " + errorType.ToString();
                if (BuildConfiguration.Active.ShowDebugMenu)
                {
                    body += "\nError Message: " + error;
                }
                button = "Reload";
            }

            // ForceKeepOpen keeps the error popup on screen until the player presses Reload.
            var popupFlags = PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive | PopupManager.OpenFlags.ForceKeepOpen;
            SingletonMonoBehaviour<PopupManager>.Instance.Open<NotificationPopup>(popupFlags,
                popup =>
                {
                    popup.Init(title, body,
                        button, Reload, errorHelpshifId
                    );
                }
            );

            // Sends the error type and message as a Unity Analytics custom event.
            Analytics.CustomEvent(
                "SdkTransportError", new Dictionary<string, object>
                {   {"ErrorType", errorType},
                    {"Error", error}
                }
            );

            Logger.LogError(errorType + " " + error);
        }

        /// <summary>
        /// In offline mode models are saved when the app is paused, not when it resumes.
        /// </summary>
        void OnApplicationPause(bool paused)
        {
            if (paused && BuildConfiguration.Active.OfflineMode)
            {
                Pipeline.SaveModels();
            }
        }

        /// <summary>
        /// Offline mode saves models before logout; logout happens in every mode.
        /// </summary>
        void OnApplicationQuit()
        {
            if (BuildConfiguration.Active.OfflineMode)
            {
                Pipeline.SaveModels();
            }
            // Logs out last, after any offline save.
            Pipeline.Logout();
        }

        /// <summary>
        /// Once the gacha model loads, builds a notification message for each gacha with a nonzero
        /// RefreshTime, timed at now plus that gacha's remaining cooldown.
        /// </summary>
        public void SetGachaNotifications()
        {
            var gachas = Pipeline.ContentManager.GetContent<GachaList>("BinaryGed/GachaList");
            this.SubscribeToModelLoading(PegasusModel.Gacha, (gacha) =>
            {
                for (int i = 0; i < gachas.Count; i++)
                {
                    // A RefreshTime of 0 means no message is built for that gacha.
                    if (gachas[i].RefreshTime != 0)
                    {
                        var notification = new NotificationMessage()
                        {
                            Message = "Gacha " + Localization.Instance.GetGachaName(gachas[i].Id) + " " + Localization.Instance.GetGachaShortDescription(gachas[i].Id) + " is ready! Go and get it free!",
                            NotificationId = "GACHA_" + gachas[i].Id
                        };
                        {
                            // The cooldown is added as milliseconds; for example 3,600,000 places
                            // the time one hour from now.
                            notification.Time = DateTime.Now.AddMilliseconds(gacha.GetRemainingCooldown(gachas[i], Pipeline.Time));
                        };
                    }
                }
            });
        }

        /// <summary>
        /// The bool parameter lets Reload be passed directly as the popups' button callback.
        /// </summary>
        public void Reload(bool doRealod = true)
        {
            StartCoroutine(ReloadCoroutine());
        }

        /// <summary>
        /// Logs out, wipes the player when a reset was requested, destroys popups and waits until
        /// none remain, unloads bundles, caches and unused assets, loads DummyLoadingScene and
        /// clears the model. It then removes the popup handlers and runs Awake and InitializeGame
        /// again, because Start does not run a second time.
        /// </summary>
        private IEnumerator ReloadCoroutine()
        {
            Pipeline.Logout();

            // A reset removes the device token, the stored FTUE choice and client storage, so the
            // next session starts without a stored token.
            if (_resetPlayer)
            {
                PlayerPrefs.DeleteKey("DeviceToken");
                if (PlayerPrefs.HasKey("FTUEChoice"))
                {
                    PlayerPrefs.DeleteKey("FTUEChoice");
                }
                PlayerPrefs.Save();
                QuareTor.Sdk.UnityStorageService.ClearClientStorage();
                Debug.Log("Player cleared");
            }
            _resetPlayer = false;

            // destroy all popups
            SingletonMonoBehaviour<PopupManager>.Instance.DestroyPopups();

            // Wait till popups are destroyed
            while (SingletonMonoBehaviour<PopupManager>.Instance.transform.childCount > 0)
            {
                yield return null;
            }

            // Bundles are unloaded only after every popup is gone.
            yield return ResetAssetBundleManager();

            //clear charactersLoader
            SingletonMonoBehaviour<CharacterLoader>.Instance.ClearCache();

            // Waits for unused asset unloading to finish before forcing a garbage collection.
            yield return Resources.UnloadUnusedAssets();
            System.GC.Collect();

            // Switching to the dummy scene leaves the current game scenes before the new load
            // starts.
            SceneManager.LoadScene("DummyLoadingScene");
            _loadingState = "Reloading";
            PegasusModel = null;
            SecondaryAuthenticatorLoginPromptDone = false;

            // The handlers are removed before Awake adds them again, so each is subscribed only
            // once.
            SingletonMonoBehaviour<PopupManager>.Instance.PopupOpened -= OnPegasusPopupOpened;
            SingletonMonoBehaviour<PopupManager>.Instance.FocusChanged -= OnPegasusPopupFocusChanged;
            PopupUIReady -= OnPegasusPopupUIReady;

            // Awake builds a new pipeline, and InitializeGame then creates a new session with it.
            Awake();
            InitializeGame();
        }

        /// <summary>
        /// Waits for all bundles to unload, then drops the collection; the next LoadGame loads it
        /// again in LoadAssetBundleCollection.
        /// </summary>
        private IEnumerator ResetAssetBundleManager()
        {
            bool unloading = true;
            AssetBundleManager.Instance.UnloadAllAssetBundles(true, () => { unloading = false; });

            while (unloading)
            {
                yield return null;
            }

            // Runs only after the unload callback has fired.
            AssetBundleManager.Instance.UnloadCollection();
        }

        /// <summary>
        /// Set by ResetPlayer and consumed and cleared by ReloadCoroutine.
        /// </summary>
        bool _resetPlayer = false;
        /// <summary>
        /// Requests a reload that also wipes the stored player data, and resets Time.timeScale to 1
        /// before reloading.
        /// </summary>
        public void ResetPlayer()
        {
            _resetPlayer = true;
            Time.timeScale = 1.0f;
            Reload();
        }

        /// <summary>
        /// Reacts to a nonzero level by writing the player's current Level from the model into the
        /// discovery info, not the level argument.
        /// </summary>
        public void OnXpChanged(int xp, int level)
        {
            if (level != 0)
            {
                PlayerInfoController.UpdatePlayerInfo(
                    (info) => { info.PlayerLevel = PegasusModel.Player.Level; },
                    true
                );
            }
        }

        /// <summary>
        /// Records a loading step once: a repeat of the previous step is ignored. Otherwise it
        /// logs, sends the step with its time since startup and the previous step's duration to
        /// both analytics systems, moves the step timestamp forward and refreshes the loading
        /// label.
        /// </summary>
        public void UpdateLoadingStep(string stepName, string sceneName = null)
        {
            // Repeats return early, which keeps per-frame callers such as IsReadyToEnter from
            // sending duplicate events.
            if (stepName == _lastStep) return;

            _lastStep = stepName;

            _log.Debug(() => string.Format("Loading Step:{0}, time: {1}", stepName, Time.realtimeSinceStartup));

            // For example a previous step at 3.2 s and this call at 5.0 s give a
            // PreviousStepDuration of 1.8 s.
            Analytics.CustomEvent("Loading_Step", new Dictionary<string, object>
            {
                {"StepName", stepName},
                {"RealTimeSinceStartup", Time.realtimeSinceStartup},
                {"PreviousStepDuration", Time.realtimeSinceStartup - _timestamp}
            });

            ClientAnalyticsManager.Instance.CreateEvent("Loading_Step")
                .AddProperty("Step", stepName)
                .AddProperty("RealTimeSinceStartup", Time.realtimeSinceStartup)
                .AddProperty("PreviousStepDuration", Time.realtimeSinceStartup - _timestamp)
                .Send();

            // The new step's start time, used for the next step's duration.
            _timestamp = Time.realtimeSinceStartup;

            // The label is localized once the app package is loaded; before that the raw step name
            // is shown.
            if (QuareTor.Sdk.UX.Globalization.Localization.Instance.AppPackageLoaded)
            {
                _loadingState = Localization.Instance.GetLoadingStepName(stepName, sceneName);
                _log.Debug(() => string.Format("Loading Step: '{0}' scene: '{1}' time: {2}", stepName, sceneName, Time.realtimeSinceStartup));
            }
            else
            {
                _loadingState = stepName;
            }

            // Flushes Unity Analytics after each step.
            Analytics.FlushEvents();
        }

        /// <summary>
        /// Reads the config file from streaming assets and deserializes it with its type
        /// information through JsonSerializer.
        /// </summary>
        void InitializeHelpshiftConfig()
        {
            var fileName = "BinaryGed/HelpshiftConfigList";
            var fileContent = ClientUtils.LoadFileFromStreamingAssets(fileName);

            HelpShiftConfig = new JsonSerializer().DeserializeWithType<HelpshiftConfigList>(fileContent);
        }

        /// <summary>
        /// Loads the same sheet through the pipeline and replaces the streaming-assets copy when it
        /// arrives.
        /// </summary>
        private void LoadHelpshiftGed()
        {
            Pipeline.LoadContent("BinaryGed", "BinaryGed/HelpshiftConfigList", false, content =>
            {
                HelpShiftConfig = (HelpshiftConfigList)content;
            });
        }

        // this function takes a context and a ruleType and returns a bool whether to override the regular authentication flow
        // if it returns true it means that the rules for the context/ruleType should take precedence over the regular authentication flow
        public bool ShouldOverrideRegularRules(string context, string ruleType)
        {
            // Returns false for every context and rule type, so callers keep the regular flow.
            return false;
        }
    }
}
