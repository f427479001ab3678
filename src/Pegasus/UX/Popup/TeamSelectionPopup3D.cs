/*
 * Drives the team picker shown before a mission, where the player fills up to five slots from the
 * character roster. The chosen characters are drawn as 3D models by a dedicated camera into a
 * render texture. One of the Init overloads stores the mission (solo clue, daily dungeon, timed,
 * underfire support, FTUE battle) and may pre-count enemies, while OnOpen subscribes to nine
 * models and waits for all of them. UpdateVisualization then picks a layout by mission kind and
 * builds the roster, restoring saved teams. Selection taps update the slot array
 * `_selectedCharacters`, the podium models and the start button. StartMission validates the team,
 * then sends a command or loads a combat scene. Story battles take effect whenever the case
 * container reports a current case. Teardown runs through Clear from both OnClose and the
 * Destroyed event.
 */
using DG.Tweening;
using Brivatec.Sdk;
using Brivatec.Sdk.Math;
using QuareTor.Sdk.AssetBundleManager;
using QuareTor.Sdk.Audio;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.ClientAnalytics;
using Pegasus.Combat;
using Pegasus.FirstTimeUserExperience;
using Pegasus.Location;
using Pegasus.Model;
using Pegasus.Model.Analytics;
using Pegasus.Model.Character;
using Pegasus.Model.Combat;
using Pegasus.Model.Discovery;
using Pegasus.Model.FirstTimeUserExperience;
using Pegasus.Model.Missions;
using Pegasus.Utils;
using Pegasus.UX.CharacterRoster;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
    public class TeamSelectionPopup3D : PopupBase
    {
        /// <summary>
        /// Audio event played when a roster character is taken out of a slot or a friend is
        /// deselected.
        /// </summary>
        private const string _audioEventNameCharacterSelected = "Common/UI/UI_SelectObject";
        /// <summary>
        /// Audio event played when a character or friend is placed into a slot.
        /// </summary>
        private const string _audioEventNameCharacterRemoved = "Common/UI/UI_SelectAction";

        [Header("Common")]
        [SerializeField] private GameObject _characterIconPrefabHolder;
        [SerializeField] private GameObject _rewardItemPrefab;
        [SerializeField] private Transform _rosterContainer;
        [SerializeField] private TextMeshProUGUI _friendRosterText;
        [SerializeField] private Transform _friendRosterContainer;
        [SerializeField] private Transform _selectedTeamContainer;
        /// <summary>
        /// Parent transforms that receive the loaded 3D character models. They are indexed by slot,
        /// and the friend slot sits at index CampaignTeamSizeMax.
        /// </summary>
        [SerializeField] private GameObject[] _characterSlots;
        [SerializeField] private GameObject[] _characterPodiums;
        [SerializeField] private Sprite[] _alignmentIcons;
        [SerializeField] private TextMeshProUGUI _leaderSkillText;
        [SerializeField] private Color _leaderSkillLockedColor;
        /// <summary>
        /// One podium per slot, parallel to `_characterSlots`. A podium is shown while its slot is
        /// empty and hidden once a model is placed on it.
        /// </summary>
        [SerializeField] private Podium[] _podiums;
        [SerializeField] private TextMeshProUGUI _energyMeter;
        [SerializeField] private Camera _camera3d;
        /// <summary>
        /// Created in OnOpen at a size derived from the screen width and released in OnClose.
        /// `_camera3d` renders into it, and `_renderRawImage` displays it.
        /// </summary>
        private RenderTexture _renderTexture;
        [SerializeField] private RawImage _renderRawImage;

        /// <summary>
        /// Per-slot decoration. Each entry in Stars is a row whose first five children are star
        /// objects. AlignmentIcons holds three icons, matched 1-based against an alignment id.
        /// </summary>
        [System.Serializable] public struct Podium
        {
            public GameObject GameObject;
            public TextMeshProUGUI LeaderText;
            public TextMeshProUGUI FriendText;
            public GameObject[] Stars;
            public GameObject[] AlignmentIcons;
        }

        [Header("Right side parts")]
        [SerializeField] private GameObject _regularMissions;
        [SerializeField] private GameObject _timedMissions;
        [SerializeField] private GameObject _supportMissions;
        [SerializeField] private GameObject _highValueTargets;

        [Header("Team Selection Buttons")]
        [SerializeField] private Image[] _teamButtonSelectedFrames;
        [SerializeField] private GameObject _teamButtonsContainer;
        [SerializeField] private CanvasGroup _teamButtonsCanvasGrp;
        [SerializeField] private GameObject _teamButtonsLockedContainer;
        /// <summary>
        /// Canvas group alpha used when the team feature is unlocked; the next field is used while
        /// it is still locked.
        /// </summary>
        [SerializeField] private float _teamsEnabledAlpha;
        [SerializeField] private float _teamsDisabledAlpha;
        [SerializeField] private TextMeshProUGUI _teamSelectUnlockedAt;

        [Header("Start button")]
        [SerializeField] private Button _startButton;
        [SerializeField] private TextMeshProUGUI _startButtonCostText;
        [SerializeField] private Image _startButtonCostIcon;

        [Header("Regular")]
        [SerializeField] private TextMeshProUGUI[] _enemyAlignmentsText;
        [SerializeField] private TextMeshProUGUI _enemyWavesText;
        [SerializeField] private TextMeshProUGUI _difficultyText;
        /// <summary>
        /// Shows the mission's main target enemy in the regular mission panel.
        /// </summary>
        [SerializeField] private CharacterRosterItem _mainTargetRosterItem;

        [Header("Timed mission")]
        [SerializeField] private TextMeshProUGUI _timedMissionDurationText;
        [SerializeField] private TextMeshProUGUI _timedMissionBonusesText;
        [SerializeField] private TextMeshProUGUI _timedMissionAvailableText;
        [SerializeField] private Transform _timedMissionTeamStrengthBar;
        [SerializeField] private TextMeshProUGUI _timedMissionBonus1Text;
        [SerializeField] private TextMeshProUGUI _timedMissionBonus2Text;
        /// <summary>
        /// Filled in order from the three reward entries of a timed mission. Indices 0 to 3 are
        /// later enabled or greyed by UpdatePowerLevel.
        /// </summary>
        [SerializeField] private RewardItem[] _timedMissionRewardItems;

        [Header("Support mission")]
        [SerializeField] private TextMeshProUGUI _underfireMissionDurationText;
        [SerializeField] private TextMeshProUGUI _underfireMissionDurationNewText;
        [SerializeField] private TextMeshProUGUI _underfireMissionCharactersText;
        [SerializeField] private TextMeshProUGUI _underfireMissionBonusesText;
        [SerializeField] private Image _underfireMissionAlignmentIcon;

        [Header("Character info popup")]
        [SerializeField] private GameObject _infoPopup;
        [SerializeField] private TextMeshProUGUI _infoPopupCharacterName;
        [SerializeField] private TextMeshProUGUI _infoPopupLevel;
        [SerializeField] private TextMeshProUGUI _infoPopupId;
        [SerializeField] private Image _infoPopupAlignmentIcon;
        [SerializeField] private TextMeshProUGUI _infoPopupAlignment;
        [SerializeField] private TextMeshProUGUI _infoPopupClass;
        [SerializeField] private TextMeshProUGUI _infoPopupHp;
        [SerializeField] private TextMeshProUGUI _infoPopupAtk;
        [SerializeField] private TextMeshProUGUI _infoPopupDef;
        [SerializeField] private TextMeshProUGUI _infoPopupSpd;
        [SerializeField] private TextMeshProUGUI _infoPopupAtkPlus;
        [SerializeField] private TextMeshProUGUI _infoPopupDefPlus;
        [SerializeField] private Image[] _infoPopupRarityStars;
        /// <summary>
        /// XP fill for the info popup, set to a 0 to 1 fraction.
        /// </summary>
        [SerializeField] private ValueBar _infoPopupXpBar;

        private CharacterInventoryModel _characterInventory;
        private List<CharacterModel> _characterRoster;
        /// <summary>
        /// Set by the timed overload of Init. When non-null, it switches visualization, roster
        /// filtering, power calculation and StartMission into timed mode.
        /// </summary>
        private TimedMissionProgress _timedMissionProgress;
        private TimedMissionModel _timedMissionModel;
        /// <summary>
        /// Map entry refreshed after a timed mission starts or when the popup closes.
        /// </summary>
        private MapInfoPopup _timedMissionItem;

        private CaseContainerModel _caseContainerModel;
        private CaseProgressionModel _caseProgressionModel;
        /// <summary>
        /// Waves of the current story mission, filled by CaseContainerLoaded only when the
        /// container has a current case. Element 0 supplies cost, cost type and target.
        /// </summary>
        private List<StoryBattles> _storyBattle;

        private DailyDungeonModel _dailyDungeonModel;
        private DailyDungeonMission _dailyDungeonMission;

        private SoloClueMission _soloClueMission;
        private SoloClueModel _soloClueModel;

        private LocationModel _locationModel;

        private SocialMissionsModel _socialMissionsModel;
        private UnderfireMissionSharedModel _underfireMission;
        /// <summary>
        /// Index into `_underfireMission.SupportMissions`. It is sent to the join command as a
        /// 1-based value.
        /// </summary>
        private int _underfireSupportMissionIndex;

        private FTUEModel _ftueModel;
        private FTUEBattlesModel _ftueBattlesModel;
        /// <summary>
        /// Built in FTUEBattlesModelLoaded from whatever `_ftueId` holds at that moment. A
        /// non-empty list selects FTUE mode.
        /// </summary>
        private List<FTUEBattles> _ftueBattleDetails;
        private string _ftueId;

        private Config _config;

        /// <summary>
        /// Handle kept so OnClose can stop the energy refresh loop.
        /// </summary>
        private Coroutine _energyUpdateCoroutine;

        /// <summary>
        /// Number of slots usable for the current mission. Each visualization method sets it: the
        /// config team size, the timed mission's CharacterAmount, the support mission's TeamSize,
        /// or 3 for story battles.
        /// </summary>
        private int _characterAmountMax;
        private int _currentWaves;
        /// <summary>
        /// Enemy counts by ClassId 1, 2 and 3, filled by the Init overloads or by the story
        /// visualization and shown as three text lines.
        /// </summary>
        private int _currentEnforcers;
        private int _currentElites;
        private int _currentUndergrounds;

        /// <summary>
        /// Id of the last enemy matched while counting. It becomes the main target shown for solo,
        /// daily and FTUE missions.
        /// </summary>
        private string _currentMaintargetId;

        /// <summary>
        /// Battle scene names of the player's current map location. Solo and campaign starts pick
        /// one at random.
        /// </summary>
        private string[] _battleScenes;

        /// <summary>
        /// Roster entries created by UpdateRosterVisualisation. Selection and team switching search
        /// this list for a RefId.
        /// </summary>
        private List<CharacterRosterItem> _characterRosterItems = new List<CharacterRosterItem>();

        /// <summary>
        /// Counts how many times each holder transform has been cleared. ShowCharacter compares
        /// this count before and after its async load to drop stale models.
        /// </summary>
        private Dictionary<Transform, int> _holderClearCounts = new Dictionary<Transform, int>();

        /// <summary>
        /// Row of `_selectedCharacters` being edited. It is also the team index used for Blackboard
        /// save keys.
        /// </summary>
        private int _currentTeam = 0;
        /// <summary>
        /// Four team rows of slot values. -1 marks an empty slot, and other values are roster
        /// RefIds. The friend slot in row 0 instead holds the friend item's index in the friend
        /// roster container.
        /// </summary>
        private long[][] _selectedCharacters = new long[4][];


        /// <summary>
        /// Numeric format for the info popup stats: one decimal place, so 12.345 shows as 12.3.
        /// </summary>
        private const string STAT_FORMAT = "0.0";

        /// <summary>
        /// Resets all slot and podium state, builds the render texture and requests every model.
        /// WaitForModels then finishes setup asynchronously, so the Init overloads called on the
        /// opened popup can still set mission fields before the models arrive.
        /// </summary>
        public override void OnOpen()
        {
            // Allocates five slots per team and marks each one empty with -1. Every later check
            // for a filled slot relies on `>= 0`.
            for(int i = 0; i < _selectedCharacters.Length; ++i)
            {
                _selectedCharacters[i] = new long[5];
                for(int j = 0; j < _selectedCharacters[i].Length; ++j)
                {
                    _selectedCharacters[i][j] = -1;
                }
            }
            // Turns the main scene camera off while the popup owns the screen; OnClose turns it
            // back on.
            MainCamera.Instance.Camera.enabled = false;
            _infoPopup.SetActive(false);
            _regularMissions.SetActive(false);
            _timedMissions.SetActive(false);
            _supportMissions.SetActive(false);
            _highValueTargets.SetActive(false);

            _friendRosterContainer.gameObject.SetActive(false);
            _friendRosterText.gameObject.SetActive(false);

            for(int i = 0; i < _teamButtonSelectedFrames.Length; ++i)
            {
                _teamButtonSelectedFrames[i].enabled = i == _currentTeam;
            }

            // Hides every podium and all of its stars, alignment icons and leader/friend labels.
            // The mission-specific visualization then enables only what applies.
            for(int i = 0; i < _podiums.Length; ++i)
            {
                _podiums[i].LeaderText.enabled = false;
                _podiums[i].FriendText.enabled = false;
                for(int j = 0; j < _podiums[i].Stars.Length; ++j)
                {
                    // Each star row is expected to have at least five children, one per possible
                    // star.
                    for(int k = 0; k < 5; ++k)
                    {
                        _podiums[i].Stars[j].transform.GetChild(k).gameObject.SetActive(false);
                    }
                }
                for(int j = 0; j < _podiums[i].AlignmentIcons.Length; ++j)
                {
                    _podiums[i].AlignmentIcons[j].SetActive(false);
                }
                _podiums[i].GameObject.SetActive(false);
            }

            // Both clears go through ClearHolder, which also seeds `_holderClearCounts` for the
            // roster container and every slot. ShowCharacter later reads that count.
            ClearRoster();
            ClearSelectedTeam();

            Rect rect = (_renderRawImage.transform as RectTransform).rect;
            Vector3 lossyScale = (_renderRawImage.transform as RectTransform).lossyScale;
            Vector2 canvasScale = new Vector2(1f/lossyScale.x, 1f/lossyScale.y);
            // Sizes the texture by screen width relative to 1334 on both axes. For example, on a
            // 2668-pixel-wide screen a 600x400 rect gives a 1200x800 texture.
            canvasScale = new Vector2(Screen.width / 1334f,
                                      Screen.width / 1334f);
            Vector2 size = Vector2.Scale(rect.size, canvasScale);
            // Requests a 16-bit depth buffer so the 3D models are depth-sorted correctly in the
            // render texture.
            _renderTexture = new RenderTexture((int)size.x, (int)size.y, 16, RenderTextureFormat.ARGB32);
            _renderTexture.Create();
            _camera3d.targetTexture = _renderTexture;
            _renderRawImage.texture = _renderTexture;

            // Runs Clear if the popup is destroyed without going through OnClose.
            Destroyed += OnDestroyed;

            // Uses the first entry of the config list for team size limits.
            _config = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];

            PegasusModel pm = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel;
            // Each callback just stores its model, and some derive cached data. AllModelsLoaded
            // polls these fields until all nine are non-null.
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<CharacterInventoryModel>(pm.CharacterInventoryDynamic, CharacterInventoryLoaded);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<TimedMissionModel>(pm.TimedMissionsDynamic, TimedMissionLoaded);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<CaseContainerModel>(pm.CaseContainerDynamic, CaseContainerLoaded);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<DailyDungeonModel>(pm.DailyDungeonDynamic, DailyDungeonLoaded);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<SoloClueModel>(pm.SoloClueModelDynamic, SoloClueLoaded);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<LocationModel>(pm.LocationModelDynamic, LocationModelLoaded);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<SocialMissionsModel>(pm.SocialMissonsModelDynamic, SocialMissionsModelLoaded);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<FTUEBattlesModel>(pm.FTUEBattlesModelDynamic, FTUEBattlesModelLoaded);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<FTUEModel>(pm.FTUEModelDynamic, FTUEModelLoaded);

            // Roster building must wait for the character inventory and all other models, so it
            // runs in a coroutine instead of here.
            StartCoroutine(WaitForModels());

            _energyUpdateCoroutine = StartCoroutine(EnergyUpdateCoroutine());

            // Draws the meter right away, since the refresh coroutine first waits until the next
            // recharge.
            UpdateEnergyMeter();
        }

        /// <summary>
        /// Prepares a solo clue mission. It counts waves among opponent keys 0, 1 and 2, and counts
        /// each opponent id by class (1, 2 or 3) after looking it up in the character list. For
        /// example, keys 0 and 2 with two class-1 opponents each give 2 waves and 4 enforcers.
        /// Opponent ids missing from the list are not counted.
        /// </summary>
        public void Init(SoloClueMission soloClueMission)
        {
            _soloClueMission = soloClueMission;

            CharactersList cl = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList");
            int charactersCount = cl.Count;

            _currentEnforcers = _currentElites = _currentUndergrounds = 0;

            _currentWaves = 0;

            // Only wave keys 0 to 2 are examined; any other key is not counted here.
            for (int i = 0; i < 3; i++)
            {
                if (_soloClueMission.Opponents.ContainsKey(i))
                {
                    _currentWaves++;
                    for (int j = 0; j < _soloClueMission.Opponents[i].Count; j++)
                    {
                        string opponentId = _soloClueMission.Opponents[i][j];
                        for (int characterIndex = 0; characterIndex < charactersCount; characterIndex++)
                        {
                            if (cl[characterIndex].Id == opponentId)
                            {
                                if (cl[characterIndex].ClassId == 1) _currentEnforcers++;
                                if (cl[characterIndex].ClassId == 2) _currentElites++;
                                if (cl[characterIndex].ClassId == 3) _currentUndergrounds++;
                                // Overwritten on every match, so the last known opponent of the
                                // last wave becomes the main target.
                                _currentMaintargetId = opponentId;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prepares an FTUE battle. The id is stored first because FTUEBattlesModelLoaded builds
        /// the battle details from `_ftueId`, and the counting coroutine needs those details.
        /// </summary>
        public void Init(string id)
        {
            _ftueId = id;

            StartCoroutine(InitFTUE(id));

        }

        
        private IEnumerator InitFTUE(string ftueID)
        {
            // Blocks until the FTUE battles model callback has run and filled
            // `_ftueBattleDetails`.
            yield return new WaitUntil(IsFTUEBattlesModelLoaded);

            // An id with no battle details stops the coroutine with an exception instead of
            // showing an empty mission.
            if (_ftueBattleDetails.Count == 0)
            {
                throw new System.Exception("Cannot find details for FTUEBattle with Id: " + ftueID);
            }

            CharactersList characterListModel = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList");
            int charactersCount = characterListModel.Count;

            _currentEnforcers = _currentElites = _currentUndergrounds = 0;

            // Each FTUE battle entry counts as one wave. Its enemy ids are counted by class in the
            // same way as the other Init overloads.
            _currentWaves = _ftueBattleDetails.Count;

            for (int ftueBattleWaveIndex = 0; ftueBattleWaveIndex < _currentWaves; ++ftueBattleWaveIndex)
            {
                FTUEBattles ftueBattle = _ftueBattleDetails[ftueBattleWaveIndex];

                for (int enemyIndex = 0; enemyIndex < ftueBattle.GetEnemyID().Length; ++enemyIndex)
                {
                    string ftueBattleEnemyId = ftueBattle.GetEnemyID()[enemyIndex];
                    for (int characterIndex = 0; characterIndex < charactersCount; ++characterIndex)
                    {
                        if (characterListModel[characterIndex].Id == ftueBattleEnemyId)
                        {
                            if (characterListModel[characterIndex].ClassId == 1) _currentEnforcers++;
                            if (characterListModel[characterIndex].ClassId == 2) _currentElites++;
                            if (characterListModel[characterIndex].ClassId == 3) _currentUndergrounds++;
                            _currentMaintargetId = ftueBattleEnemyId;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the timed mission and the map entry to refresh later. No enemy counting applies
        /// because the timed layout shows bonuses and rewards instead.
        /// </summary>
        public void Init(TimedMissionProgress timedMission, MapInfoPopup timedMissionItem)
        {
            _timedMissionItem = timedMissionItem;
            _timedMissionProgress = timedMission;
        }

        /// <summary>
        /// Stores the underfire mission and which of its support missions this team joins. Team
        /// size and requirements are read from that support mission when needed.
        /// </summary>
        public void Init(UnderfireMissionSharedModel underfireMission, int supportMissionIndex)
        {
            _underfireMission = underfireMission;
            _underfireSupportMissionIndex = supportMissionIndex;
        }

        /// <summary>
        /// Prepares a daily dungeon mission. Each wave counts as one wave, and each wave enemy is
        /// counted by class. For example, 3 waves of 2 class-2 enemies give 6 elites, and the last
        /// matched enemy becomes the main target.
        /// </summary>
        public void Init(DailyDungeonMission dailyDungeonMission)
        {
            _dailyDungeonMission = dailyDungeonMission;

            CharactersList cl = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList");
            int charactersCount = cl.Count;

            _currentEnforcers = _currentElites = _currentUndergrounds = 0;

            _currentWaves = _dailyDungeonMission.Waves.Count;

            for (int i = 0; i < _dailyDungeonMission.Waves.Count; i++)
            {
                DailyDungeonWave wave = _dailyDungeonMission.Waves[i];
                for (int waveEnemyIndex = 0; waveEnemyIndex < wave.Enemy.Length; waveEnemyIndex++)
                {
                    string waveEnemyId = wave.Enemy[waveEnemyIndex];
                    for (int characterIndex = 0; characterIndex < charactersCount; characterIndex++)
                    {
                        if (cl[characterIndex].Id == waveEnemyId)
                        {
                            if (cl[characterIndex].ClassId == 1) _currentEnforcers++;
                            if (cl[characterIndex].ClassId == 2) _currentElites++;
                            if (cl[characterIndex].ClassId == 3) _currentUndergrounds++;
                            _currentMaintargetId = waveEnemyId;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Waits for every model, sorts the inventory's character list with its default ordering
        /// and builds the whole screen.
        /// </summary>
        private IEnumerator WaitForModels()
        {
            yield return new WaitUntil(AllModelsLoaded);

            _characterRoster = _characterInventory.Inventory;
            _characterRoster.Sort();

            UpdateVisualization();
        }

        /// <summary>
        /// Gate for WaitForModels; all nine model fields must be set by their loading callbacks.
        /// </summary>
        private bool AllModelsLoaded()
        {
            return _locationModel != null && _characterInventory != null && _timedMissionModel != null && _caseContainerModel != null && _dailyDungeonModel != null && _soloClueModel != null && _socialMissionsModel != null & _ftueBattlesModel != null && _ftueModel != null;
        }

        /// <summary>
        /// Besides storing the model, caches the battle scenes of the player's current map location
        /// for later random scene picks.
        /// </summary>
        private void LocationModelLoaded(LocationModel model)
        {
            _locationModel = model;

            var mapLocationsList = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<MapLocationsList>("BinaryGed/MapLocationsList");
            // Finds the map location whose Id matches the player's current location id.
            MapLocations curSceneLoc = mapLocationsList.Find((MapLocations id) => { return id.Id == _locationModel.CurrentLocationId; });

            _battleScenes = curSceneLoc.GetBattleScenes();
        }

        private void SocialMissionsModelLoaded(SocialMissionsModel model)
        {
            _socialMissionsModel = model;
        }

        private void FTUEBattlesModelLoaded(FTUEBattlesModel model)
        {
            _ftueBattlesModel = model;
            // Builds the detail list from the current `_ftueId`. If Init(string) has not run yet,
            // the list reflects the id held at this point.
            _ftueBattleDetails = new List<FTUEBattles>(_ftueBattlesModel.GetFTUEBattleDetailsForId(_ftueId));
        }

        private void FTUEModelLoaded(FTUEModel model)
        {
            _ftueModel = model;
        }

        /// <summary>
        /// Wait condition for InitFTUE.
        /// </summary>
        private bool IsFTUEBattlesModelLoaded()
        {
            return (_ftueBattlesModel != null) ? true : false;
        }

        private void SoloClueLoaded(SoloClueModel model)
        {
            _soloClueModel = model;
        }

        private void DailyDungeonLoaded(DailyDungeonModel model)
        {
            _dailyDungeonModel = model;
        }

        private void CharacterInventoryLoaded(CharacterInventoryModel model)
        {
            _characterInventory = model;
        }

        private void TimedMissionLoaded(TimedMissionModel model)
        {
            _timedMissionModel = model;
        }

        /// <summary>
        /// The story battle list is only loaded when a case is active (id above 0). Otherwise
        /// `_storyBattle` stays null and story mode is never chosen.
        /// </summary>
        private void CaseContainerLoaded(CaseContainerModel model)
        {
            _caseContainerModel = model;

            if (model.CurrentCaseId > 0)
            {
                _caseProgressionModel = model.GetCurrentCase(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);
                _storyBattle = _caseProgressionModel.GetCurrentMission(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);
            }
        }

        /// <summary>
        /// Chooses one layout in a fixed priority: solo, daily, timed, underfire, FTUE, then story.
        /// Story is the fallback whenever a case is active. Roster building, leader skill and the
        /// start button then run for every mode.
        /// </summary>
        private void UpdateVisualization()
        {
            if (_soloClueMission != null)
            {
                UpdateSoloMissionVisualization();
            }
            else if (_dailyDungeonMission != null)
            {
                UpdateDailyMissionVisualization();
            }
            else if (_timedMissionProgress != null)
            {
                UpdateTimedMissionVisualization();
            }
            else if (_underfireMission != null)
            {
                UpdateUnderfireVisualization();
            }
            else if (_ftueBattleDetails != null && _ftueBattleDetails.Count > 0)
            {
                UpdateFTUEMissionVisualization();
            }
            else if (_storyBattle != null)
            {
                UpdateStoryMissionVisualization();
            }

            // The roster is built over several frames, while the leader skill and start button
            // update immediately with the current, still empty, team.
            StartCoroutine(UpdateRosterVisualisation());
            UpdateLeaderSkill();
            UpdateStartButton();
        }

        /// <summary>
        /// Regular-mission layout for an FTUE battle: free start cost with the currency icon of the
        /// first battle, no difficulty line, wave count and enemy class counts from InitFTUE, and
        /// team size from the config.
        /// </summary>
        private void UpdateFTUEMissionVisualization()
        {
            _regularMissions.SetActive(true);

            _startButtonCostText.text = 0.ToString();
            _startButtonCostIcon.enabled = true;
            GenericIconHolder.AsyncSetCurrencyIcon(_startButtonCostIcon, _ftueBattleDetails[0].CostType);
            _difficultyText.gameObject.SetActive(false);

            // Wave count is the number of FTUE battle entries, passed as text for the {amount}
            // placeholder.
            _enemyWavesText.text = Localization.Instance.GetText("LOC_UI_MISSION_WAVES{amount}", _ftueBattleDetails.Count.ToString());

            _enemyAlignmentsText[0].text = string.Format("{0} {1}", _currentEnforcers, Localization.Instance.GetCharacterAlignment(1));
            _enemyAlignmentsText[1].text = string.Format("{0} {1}", _currentElites , Localization.Instance.GetCharacterAlignment(2));
            _enemyAlignmentsText[2].text = string.Format("{0} {1}", _currentUndergrounds, Localization.Instance.GetCharacterAlignment(3));

            // Hides the main target when no enemy id was matched against the character list.
            if (string.IsNullOrEmpty(_currentMaintargetId))
           {
                _mainTargetRosterItem.gameObject.SetActive(false);
            }
            else
            {
                _mainTargetRosterItem.gameObject.SetActive(true);
                // Shows the main target as an enemy with a fixed class argument of 1.
                _mainTargetRosterItem.InitAsEnemy(_currentMaintargetId, 1);
            }


            // Enables slots and podiums below the config team size and disables the rest,
            // including the friend slot.
            _characterAmountMax = _config.CampaignTeamSizeMax;
            for (int i = 0; i < _characterSlots.Length; ++i)
            {
                SetCharacterSlotAvailble(i, i < _characterAmountMax);
            }

            // Marks the first podium as the leader position.
            _podiums[0].LeaderText.enabled = true;
        }

        /// <summary>
        /// Regular-mission layout for a solo clue: cost and currency, localized difficulty, wave
        /// and class counts, and main target. A visited street node adds an extra friend slot after
        /// the regular ones.
        /// </summary>
        private void UpdateSoloMissionVisualization()
        {
            _regularMissions.SetActive(true);

            _startButtonCostText.text = _soloClueMission.Cost.ToString();
            _startButtonCostIcon.enabled = true;
            GenericIconHolder.AsyncSetCurrencyIcon(_startButtonCostIcon, _soloClueMission.CostType);
            // Joins the localized difficulty label and value with a colon, for example
            // "Difficulty:Hard".
            _difficultyText.text = string.Format("{0}:{1}", Localization.Instance.GetText("LOC_DIFFICULTY"), Localization.Instance.GetSoloClueDifficulty(_soloClueMission.GetDifficulty()));

            // Counts every key in Opponents, whereas Init counts only keys 0 to 2.
            _enemyWavesText.text = Localization.Instance.GetText("LOC_UI_MISSION_WAVES{amount}", _soloClueMission.Opponents.Keys.Count); 

            _enemyAlignmentsText[0].text = string.Format("{0} {1}", _currentEnforcers, Localization.Instance.GetCharacterAlignment(1));
            _enemyAlignmentsText[1].text = string.Format("{0} {1}", _currentElites, Localization.Instance.GetCharacterAlignment(2));
            _enemyAlignmentsText[2].text = string.Format("{0} {1}", _currentUndergrounds, Localization.Instance.GetCharacterAlignment(3));

            if (string.IsNullOrEmpty(_currentMaintargetId))
            {
                _mainTargetRosterItem.gameObject.SetActive(false);
            }
            else
            {
                _mainTargetRosterItem.gameObject.SetActive(true);
                _mainTargetRosterItem.InitAsEnemy(_currentMaintargetId, 1);
            }


            _characterAmountMax = _config.CampaignTeamSizeMax;
            for(int i = 0; i < _characterSlots.Length; ++i)
            {
                SetCharacterSlotAvailble(i, i < _characterAmountMax);
            }

            _podiums[0].LeaderText.enabled = true;

            // When the player arrived from a selected street node, that node's character fills the
            // slot right after the regular team. For example, a team size of 4 puts it in slot 4,
            // which is also the friend slot index used by FriendCharacterSelected.
            if(LocationController.Instance.WasSelectedNode != null)
            {
                //Last character
                SetCharacterSlotAvailble(_characterAmountMax, true);
                _podiums[_characterAmountMax].FriendText.enabled = true;
                StartCoroutine(ShowCharacter(_characterAmountMax, LocationController.Instance.WasSelectedNode.CharacterId));
            }
        }

        /// <summary>
        /// Regular-mission layout for a daily dungeon: cost, currency and difficulty come from the
        /// mission data, and waves and class counts come from the Init overload.
        /// </summary>
        private void UpdateDailyMissionVisualization()
        {
            _regularMissions.SetActive(true);

            _startButtonCostText.text = _dailyDungeonMission.Data.Cost.ToString();
            _startButtonCostIcon.enabled = true;
            GenericIconHolder.AsyncSetCurrencyIcon(_startButtonCostIcon, _dailyDungeonMission.Data.CostType);
            _difficultyText.text = string.Format("{0}:{1}", Localization.Instance.GetText("LOC_DIFFICULTY"), Localization.Instance.GetDailyDungeonDifficulty(_dailyDungeonMission.Data.Difficulty));

            _enemyWavesText.text = Localization.Instance.GetText("LOC_UI_MISSION_WAVES{amount}", _dailyDungeonMission.Waves.Count);

            _enemyAlignmentsText[0].text = string.Format("{0} {1}", _currentEnforcers, Localization.Instance.GetCharacterAlignment(1));
            _enemyAlignmentsText[1].text = string.Format("{0} {1}", _currentElites, Localization.Instance.GetCharacterAlignment(2));
            _enemyAlignmentsText[2].text = string.Format("{0} {1}", _currentUndergrounds, Localization.Instance.GetCharacterAlignment(3));

            if(string.IsNullOrEmpty(_currentMaintargetId))
            {
                _mainTargetRosterItem.gameObject.SetActive(false);
            }
            else
            {
                _mainTargetRosterItem.gameObject.SetActive(true);
                _mainTargetRosterItem.InitAsEnemy(_currentMaintargetId, 1);
            }


            _characterAmountMax = _config.CampaignTeamSizeMax;
            for(int i = 0; i < _characterSlots.Length; ++i)
            {
                SetCharacterSlotAvailble(i, i < _characterAmountMax);
            }

            _podiums[0].LeaderText.enabled = true;
        }

        /// <summary>
        /// Support-mission layout for an underfire mission: team size, alignment icon, current and
        /// reduced durations, requirement lines, and per-podium star rows for every rarity allowed.
        /// </summary>
        private void UpdateUnderfireVisualization()
        {
            _supportMissions.SetActive(true);

            UnderfireMissionSharedModel.SupportMission supportMission = _underfireMission.SupportMissions[_underfireSupportMissionIndex];

            // The support mission's TeamSize limits the slots; the start button later requires
            // exactly this many characters.
            _characterAmountMax = supportMission.TeamSize;
            
            // AlignmentRequirement is 1-based and indexes _alignmentIcons directly; a
            // requirement of 0 sets no icon.
            if(supportMission.AlignmentRequirement > 0)
            {
                _underfireMissionAlignmentIcon.sprite = _alignmentIcons[supportMission.AlignmentRequirement - 1];
            }

            // Shows the remaining time and the time after this team joins. For example, 3600
            // remaining with a 600 reduction per participant shows the formatted times for 3600
            // and 3000.
            long timeRemaining = _underfireMission.TimeRemaining(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time);
            _underfireMissionDurationText.text = UXHelpers.FormatTime((long)timeRemaining);
            _underfireMissionDurationNewText.text = UXHelpers.FormatTime((long)timeRemaining - supportMission.TimeReductionPerParticipant);
            _underfireMissionCharactersText.text = supportMission.TeamSize + " characters total";

            _underfireMissionBonusesText.text = string.Empty;
            if(supportMission.AlignmentRequirement > 0)
            {
                // The alignment id is passed to the localization lookup, and "s needed" is
                // appended, giving a plural requirement line.
                _underfireMissionBonusesText.text += Localization.Instance.GetCharacterAlignment(supportMission.AlignmentRequirement) + "s needed\n";
            }

            if(!string.IsNullOrEmpty(supportMission.RequiredCharacterId))
            {
                _underfireMissionBonusesText.text += Localization.Instance.GetCharacterName(CharacterHelpers.GetCharacterVisualId(supportMission.RequiredCharacterId)) + " required\n";
            }

            // Rarity requirements below 1 are raised to 1, and 5 is the top rarity. The loop then
            // fills star rows from the last row downward.
            int minRarity = Mathf.Max(1, supportMission.MinimumRarityRequirement);
            int maxRarity = 5;
            for(int i = 0; i < _characterAmountMax; ++i)
            {
                // Shows one row per allowed rarity, highest first. For example, with a minimum of
                // 3: Stars[4] shows 5 stars, Stars[3] shows 4 and Stars[2] shows 3.
                for(int j = 0; j <= maxRarity - minRarity; ++j)
                {
                    for(int starIndex = 0; starIndex < 5; ++starIndex)
                    {
                        _podiums[i].Stars[4-j].transform.GetChild(starIndex).gameObject.SetActive(starIndex < (maxRarity - j));
                    }
                }
                // Hides the rows not used above. In the minimum-3 example, 4 - (5 - 3) = 2, so
                // Stars[0] and Stars[1] are blanked.
                for(int j = 0; j < 4 - (maxRarity - minRarity); ++j)
                {
                    for(int starIndex = 0; starIndex < 5; ++starIndex)
                    {
                        _podiums[i].Stars[j].transform.GetChild(starIndex).gameObject.SetActive(false);
                    }
                }

                _podiums[i].GameObject.SetActive(true);

                // Shows only the icon whose 1-based index equals the requirement. A requirement of
                // 0 leaves all three hidden.
                for(int j = 0; j < 3; ++j)
                {
                    _podiums[i].AlignmentIcons[j].SetActive(j+1 == supportMission.AlignmentRequirement);
                }
            }

            for(int i = 0; i < _characterSlots.Length; ++i)
            {
                SetCharacterSlotAvailble(i, i < _characterAmountMax);
            }
        }

        /// <summary>
        /// Timed-mission layout: no start cost, duration and bonus lines, rarity star rows per
        /// podium, and the combined reward list, then the first strength bar update.
        /// </summary>
        private void UpdateTimedMissionVisualization()
        {
            _timedMissions.SetActive(true);

            TimedMissions mission = _timedMissionProgress.MissionData;

            // Timed missions show no cost, so the cost text is emptied and its icon hidden.
            _startButtonCostText.text = string.Empty;
            _startButtonCostIcon.enabled = false;

            _timedMissionDurationText.text = "Mission duration: " + UXHelpers.FormatTime(_timedMissionProgress.Duration);
            _timedMissionBonusesText.text = string.Empty;
            if (mission.BonusAlignmentId > 0)
            {
                _timedMissionBonusesText.text += (Localization.Instance.GetCharacterAlignment(mission.BonusAlignmentId)) + " alignment bonus\n";
            }
            if(mission.BonusClassId > 0)
            {
                // Shows the raw class id number rather than a localized name.
                _timedMissionBonusesText.text += "Class bonus: " + mission.BonusClassId + "\n";
            }
            if(!string.IsNullOrEmpty(mission.CharacterBonus))
            {
                // A required bonus character is also enforced by UpdateStartButton through
                // HasCharacter.
                if(mission.CharacterRequired)
                {
                    _timedMissionBonusesText.text += Localization.Instance.GetCharacterName(CharacterHelpers.GetCharacterVisualId(mission.CharacterBonus)) + " required\n";
                }
                else
                {
                    _timedMissionBonusesText.text += Localization.Instance.GetCharacterName(CharacterHelpers.GetCharacterVisualId(mission.CharacterBonus)) + " bonus\n";
                }
            }


            _characterAmountMax = mission.CharacterAmount;
            // Same star-row layout as the support mission, bounded by the mission's rarity range.
            // For example, min 2 and max 4 fill Stars[4], Stars[3] and Stars[2] with 4, 3 and 2
            // stars, then hide Stars[0] and Stars[1].
            int minRarity = _timedMissionProgress.MissionData.RarityMin;
            int maxRarity = _timedMissionProgress.MissionData.RarityMax;
            for(int i = 0; i < _characterAmountMax; ++i)
            {
                for(int j = 0; j <= maxRarity - minRarity; ++j)
                {
                    for(int starIndex = 0; starIndex < 5; ++starIndex)
                    {
                        _podiums[i].Stars[4-j].transform.GetChild(starIndex).gameObject.SetActive(starIndex < (maxRarity - j));
                    }
                }
                for(int j = 0; j < 4 - (maxRarity - minRarity); ++j)
                {
                    for(int starIndex = 0; starIndex < 5; ++starIndex)
                    {
                        _podiums[i].Stars[j].transform.GetChild(starIndex).gameObject.SetActive(false);
                    }
                }

                _podiums[i].GameObject.SetActive(true);
            }

            // Collects the reward items from the base, low-bonus and high-bonus reward entries in
            // that order. Their positions decide which items UpdatePowerLevel gates by power
            // thresholds.
            List<Model.RewardItem> allRewardItems = new List<Model.RewardItem>();
            RewardEntry rewardEntry = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetRewardEntryById(_timedMissionProgress.RewardEntryId);
            foreach (Model.RewardItem rewardItem in rewardEntry.RewardItems)
            {
                allRewardItems.Add(rewardItem);
            }
            rewardEntry = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetRewardEntryById(_timedMissionProgress.RewardEntryIdLowBonus);
            foreach (Model.RewardItem rewardItem in rewardEntry.RewardItems)
            {
                allRewardItems.Add(rewardItem);
            }
            rewardEntry = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetRewardEntryById(_timedMissionProgress.RewardEntryIdHighBonus);
            foreach (Model.RewardItem rewardItem in rewardEntry.RewardItems)
            {
                allRewardItems.Add(rewardItem);
            }

            // Fills the reward widgets by position. The combined list must not be longer than
            // `_timedMissionRewardItems`.
            for(int i = 0; i < allRewardItems.Count; ++i)
            {
                _timedMissionRewardItems[i].Init(allRewardItems[i]);
            }

            for(int i = 0; i < _characterSlots.Length; ++i)
            {
                SetCharacterSlotAvailble(i, i < _characterAmountMax);
            }

            // Draws the strength bar for the current (initially empty) team.
            UpdatePowerLevel();
        }

        /// <summary>
        /// Regular-mission layout for a story mission: cost from the case progression and its
        /// difficulty, a wave per story battle, enemies counted by class across all waves, the
        /// mission's target, and a fixed team size of 3.
        /// </summary>
        private void UpdateStoryMissionVisualization()
        {
            _regularMissions.SetActive(true);

            // Cost and currency both come from the first story battle; the same values are checked
            // in UpdateStartButton and StartMission.
            _startButtonCostText.text = _caseProgressionModel.GetCost(_storyBattle[0], _caseProgressionModel.Difficulty).ToString();
            _startButtonCostIcon.enabled = true;
            GenericIconHolder.AsyncSetCurrencyIcon(_startButtonCostIcon, _storyBattle[0].CostType);
            _difficultyText.text = string.Empty;

            _enemyWavesText.text = Localization.Instance.GetText("LOC_UI_MISSION_WAVES{amount}", _storyBattle.Count);

            CharactersList characters = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList");
            int charactersCount = characters.Count;

            // Story enemy counts are rebuilt here because no Init overload exists for story
            // battles.
            _currentEnforcers = _currentElites = _currentUndergrounds = 0;
            for (int j = 0; j < _storyBattle.Count; ++j)
            {
                foreach (string enemyId in _storyBattle[j].GetEnemyId())
                {
                    for (int characterIndex = 0; characterIndex < charactersCount; characterIndex++)
                    {
                        if (characters[characterIndex].Id == enemyId)
                        {
                            if (characters[characterIndex].ClassId == 1) _currentEnforcers++;
                            if (characters[characterIndex].ClassId == 2) _currentElites++;
                            if (characters[characterIndex].ClassId == 3) _currentUndergrounds++;
                            _currentMaintargetId = enemyId;
                            break;
                        }
                    }
                }
            }

            // Story labels use fixed English class names instead of localized alignment names.
            _enemyAlignmentsText[0].text = string.Format("{0} Enforcers", _currentEnforcers);
            _enemyAlignmentsText[1].text = string.Format("{0} Elites", _currentElites);
            _enemyAlignmentsText[2].text = string.Format("{0} Undergrounds", _currentUndergrounds);

            // The main target is the first battle's TargetID looked up in the character list, so
            // the counting loop above does not decide it.
            Characters targetCharacter = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList").Find((Characters a) => { return a.Id == _storyBattle[0].TargetID; });
            _mainTargetRosterItem.InitAsEnemy(targetCharacter.Id, targetCharacter.ClassId);

            // Story missions always allow three characters regardless of the config team size.
            _characterAmountMax = 3;
            for(int i = 0; i < _characterSlots.Length; ++i)
            {
                SetCharacterSlotAvailble(i, i < _characterAmountMax);
            }

            _podiums[0].LeaderText.enabled = true;
        }

        /// <summary>
        /// Shows or hides a slot holder and its podium object together, so an unavailable slot
        /// shows neither.
        /// </summary>
        private void SetCharacterSlotAvailble(int i, bool active)
        {
            _characterSlots[i].SetActive(active);
            _characterPodiums[i].SetActive(active);
        }

        /// <summary>
        /// Counts filled slots below `_characterAmountMax` and sets the start button's interactable
        /// state by mission kind. Timed needs at least one character plus the required bonus
        /// character if set. Daily, solo and story need at least one and enough currency. Underfire
        /// needs exactly the support team size. FTUE needs at least one.
        /// </summary>
        private void UpdateStartButton()
        {
            int selectedCharacterCount = 0;
            // Slots at or above `_characterAmountMax`, such as the friend slot, are not counted.
            for (int i = 0; i < _characterAmountMax; ++i)
            {
                if (_selectedCharacters[_currentTeam][i] >= 0)
                {
                    ++selectedCharacterCount;
                }
            }


            if (_timedMissionProgress != null)
            {
                if (selectedCharacterCount > 0)
                {
                    if(_timedMissionProgress.MissionData.CharacterRequired  && HasCharacter(_timedMissionProgress.MissionData.CharacterBonus) == false) _startButton.interactable = false;
                    else _startButton.interactable = true;
                }
                else
                {
                    _startButton.interactable = false;
                }
            }
            else
            {
                if (_dailyDungeonMission != null)
                {
                    bool CanAfford = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.CanAfford(_dailyDungeonMission.Data.CostType, _dailyDungeonMission.Data.Cost, SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time);
                    _startButton.interactable = (selectedCharacterCount > 0) && CanAfford;
                }
                else if (_soloClueMission != null)
                {
                        bool CanAfford = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.CanAfford(_soloClueMission.CostType, _soloClueMission.Cost, SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time);
                        _startButton.interactable = (selectedCharacterCount > 0) && CanAfford;
                }
                else if (_underfireMission != null)
                {
                    UnderfireMissionSharedModel.SupportMission supportMission = _underfireMission.SupportMissions[_underfireSupportMissionIndex];
                    // An underfire team of 2 with TeamSize 3 keeps the button disabled; only a
                    // full team enables it.
                    _startButton.interactable = (selectedCharacterCount == supportMission.TeamSize);
                }
                else if(_ftueBattleDetails != null && _ftueBattleDetails.Count > 0)
                {
                    // FTUE battles have no cost check; affordability is fixed to true.
                    bool CanAfford = true;
                    _startButton.interactable = (selectedCharacterCount > 0) && CanAfford;
                }
                else if (_storyBattle != null)
                {
                    bool CanAfford = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.CanAfford(_storyBattle[0].CostType, _caseProgressionModel.GetCost(_storyBattle[0], _caseProgressionModel.Difficulty), SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time);
                    _startButton.interactable = (selectedCharacterCount > 0) && CanAfford;
                }
            }
        }

        private void UpdateEnergyMeter()
        {
            // Shows current over maximum of the Gas currency, read at pipeline time so recharge is
            // included.
            int maxEnergy = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetCurrencyMax((int)CurrencyType.Gas);
            int curEnergy = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetCurrencyAmount(CurrencyType.Gas, SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time);
            _energyMeter.text = Localization.Instance.GetText("LOC_UI_ENERGY_COUNT", curEnergy, maxEnergy);
        } 

        /// <summary>
        /// Computes the team's power for timed missions only and maps it onto the strength bar,
        /// bonus label colors and reward availability.
        /// </summary>
        private void UpdatePowerLevel()
        {
            if(_timedMissionProgress == null) return;

            // Sums each selected character's power rating scaled by a percentage bonus.
            FixedPoint myPower = 0;
            for(int i = 0; i < _selectedCharacters[_currentTeam].Length; ++i)
            {
                if(_selectedCharacters[_currentTeam][i] >= 0)
                {
                    // Stats are refreshed before reading them so the bonus checks and power rating
                    // use current values.
                    CharacterModel character = _characterInventory.GetItemByModelRef(_selectedCharacters[_currentTeam][i]);
                    character.UpdateStats(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);
                    // Bonus is a percentage starting at 100. For example, a class match worth 20
                    // gives 120, and a rating of 40 then adds 40 * 120 * 0.01 = 48.
                    FixedPoint statBonus = 100;
                    // The character-type stat is matched against the mission's bonus class id, and
                    // the character-class stat against its bonus alignment id.
                    if(character.StatsModel.Stats.CharacterType.FinalValue == _timedMissionProgress.MissionData.BonusClassId)
                    {
                        statBonus += _timedMissionProgress.MissionData.ClassBonusAmount;
                    }
                    if(character.StatsModel.Stats.CharacterClass.FinalValue == _timedMissionProgress.MissionData.BonusAlignmentId)
                    {
                        statBonus += _timedMissionProgress.MissionData.AlignmentBonusAmount;
                    }
                    if(HasStatBonus(_timedMissionProgress.MissionData.BonusStatId, _timedMissionProgress.MissionData.BonusStatRequiredAmount, character))
                    {
                        statBonus += _timedMissionProgress.MissionData.StatBonusAmount;
                    }
                    if(character.Id == _timedMissionProgress.MissionData.CharacterBonus)
                    {
                        statBonus += _timedMissionProgress.MissionData.AlignmentBonusAmount;
                    }
                    // Adds this character's scaled rating. The 0.01 factor turns the percentage
                    // into a multiplier.
                    myPower += character.GetPowerRating(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager) * statBonus * 0.01f;
                }
            }

            // The bar spends 75% of its length up to the low target and the last 25% between low
            // and high. For example, with targets 100 and 200, a power of 50 gives 0.375.
            if(myPower <= _timedMissionProgress.LowBonusTarget)
            {
                _timedMissionTeamStrengthBar.localScale = new Vector3((float)myPower / (float)_timedMissionProgress.LowBonusTarget * 0.75f, 1f, 1f);
            }
            else
            {
                // Above the low target: with targets 100 and 200, a power of 150 gives 0.75 + 0.5
                // * 0.25 = 0.875, and 250 is capped at 1.
                _timedMissionTeamStrengthBar.localScale = new Vector3(Mathf.Min((float)1f, 0.75f + ((float)myPower - (float)_timedMissionProgress.LowBonusTarget) / ((float)_timedMissionProgress.HighBonusTarget - (float)_timedMissionProgress.LowBonusTarget) * 0.25f), 1f, 1f);
            }

            // Bonus labels turn white once power reaches their target and stay grey below it.
            _timedMissionBonus1Text.color = myPower >= _timedMissionProgress.LowBonusTarget ? Color.white : Color.gray;
            _timedMissionBonus2Text.color = myPower >= _timedMissionProgress.HighBonusTarget ? Color.white : Color.gray;

            // The first two rewards need any power at all; the third needs the low target and the
            // fourth the high target.
            _timedMissionRewardItems[0].SetAvailability(myPower > 0);
            _timedMissionRewardItems[1].SetAvailability(myPower > 0);
            _timedMissionRewardItems[2].SetAvailability(myPower >= _timedMissionProgress.LowBonusTarget);
            _timedMissionRewardItems[3].SetAvailability(myPower >= _timedMissionProgress.HighBonusTarget);
            
        }

        /// <summary>
        /// Rebuilds the roster grid and spreads instantiation over frames. It then restores saved
        /// teams or hides team buttons for timed missions, and pre-selects characters for a first
        /// FTUE battle that has no saved team.
        /// </summary>
        private IEnumerator UpdateRosterVisualisation()
        {
            ClearRoster();
            GridLayoutGroup containerGrid = _rosterContainer.GetComponent<GridLayoutGroup>();
            // Cells match the template's size so each cloned entry fills one grid cell.
            containerGrid.cellSize = (_characterIconPrefabHolder.transform as RectTransform).sizeDelta;

            // Up to 20 characters are built in one frame (batch 999). Larger rosters yield every
            // 10. For example, 35 characters yield after entries 10, 20 and 30.
            int totalCount = _characterRoster.Count;
            int batchCount = 999;
            if(totalCount > 20)
            {
                batchCount = 10;
            }

            IContentManager cm = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager;

            for(int i = 0; i < _characterRoster.Count; ++i)
            {
                GameObject go = GameObject.Instantiate(_characterIconPrefabHolder, _rosterContainer);
                go.SetActive(true);
                go.transform.GetChild(0).gameObject.SetActive(true);
                CharacterRosterItem item = go.transform.GetChild(0).GetComponent<CharacterRosterItem>();
                // Every character is listed, but those failing the mission's rarity or alignment
                // limits are flagged as unsuitable. CharacterSelected rejects them again on tap.
                bool suitable = true;

                if(_timedMissionProgress != null)
                {
                    if(_characterRoster[i].Progression.Rarity < _timedMissionProgress.MissionData.RarityMin ||
                            _characterRoster[i].Progression.Rarity > _timedMissionProgress.MissionData.RarityMax)
                    {
                        suitable = false;
                    } 
                }

                // Underfire entries are unsuitable below the minimum rarity or, when an alignment
                // is required, with a different alignment.
                if(_underfireMission != null)
                {
                    UnderfireMissionSharedModel.SupportMission supportMission = _underfireMission.SupportMissions[_underfireSupportMissionIndex];
                    if(_characterRoster[i].Progression.Rarity < supportMission.MinimumRarityRequirement ||
                            (supportMission.AlignmentRequirement > 0 && _characterRoster[i].GetAlignment(cm) != supportMission.AlignmentRequirement))
                    {
                        suitable = false;
                    } 
                }

                // The entry reports taps back to CharacterSelected and long presses or info
                // requests to ShowCharacterInfo. Reserved characters are flagged through
                // IsReserved.
                item.Init(_characterRoster[i], CharacterSelected, ShowCharacterInfo, _characterRoster[i].IsReserved, suitable);

                // Shows each entry's bonus percentage for the timed mission, read from static
                // character data rather than computed stats.
                if(_timedMissionProgress != null)
                {
                    int statBonus = 0;
                    Characters character = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList").Find( (Characters a) => { return a.Id == _characterRoster[i].Id; } );
                    if(character.TypeId == _timedMissionProgress.MissionData.BonusClassId)
                    {
                        statBonus += _timedMissionProgress.MissionData.ClassBonusAmount;
                    }
                    if(character.ClassId == _timedMissionProgress.MissionData.BonusAlignmentId)
                    {
                        statBonus += _timedMissionProgress.MissionData.AlignmentBonusAmount;
                    }
                    if(character.Id == _timedMissionProgress.MissionData.CharacterBonus)
                    {
                        statBonus += _timedMissionProgress.MissionData.AlignmentBonusAmount;
                    }
                    item.SetBonus(statBonus);
                }

                _characterRosterItems.Add(item);
                // Yields after every batchCount entries so a large roster does not stall one
                // frame.
                if((i+1) % batchCount == 0) yield return null;
            }

            // Runs after all entries exist; it only has an effect in timed mode.
            UpdatePowerLevel();

            // Non-timed missions restore saved teams and show team buttons. Timed missions hide
            // the buttons, so only the current row is used.
            if(_timedMissionProgress == null)
            {
                SelectOldTeam();

                _teamButtonsContainer.SetActive(true);
                int teamsUnlockedAtLevel = PlayerLevelFeatures.GetLevelForLevelupFeature(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager, LevelupFeature.CharacterTeams);
                // A level of 0 leaves the team buttons in their default state; otherwise they are
                // locked and dimmed until the player's level unlocks the feature.
                if(teamsUnlockedAtLevel != 0)
                {
                    _teamSelectUnlockedAt.text = teamsUnlockedAtLevel.ToString();
                    bool isLevelReached = PlayerLevelFeatures.HasUnlockedFeature(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager, LevelupFeature.CharacterTeams, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player.Level);
                    _teamButtonsLockedContainer.SetActive(!isLevelReached);
                    _teamButtonsCanvasGrp.interactable = isLevelReached;
                    _teamButtonsCanvasGrp.alpha = isLevelReached ? _teamsEnabledAlpha : _teamsDisabledAlpha;
                }
            }
            else
            {
                _teamButtonsContainer.SetActive(false);
            }

            // FTUE battles auto-fill the first roster entries unless a saved team exists, in which
            // case the saved team is restored again.
            if(_ftueBattleDetails != null && _ftueBattleDetails.Count > 0)
            {
                if(!HasTeamInBlackboardModel())
                {
                    PreSelectTeam();
                }
                else
                {
                    SelectOldTeam();
                }
            }
        }

        /// <summary>
        /// Reports whether slot 0 of any team below the first-FTUE-battle character count has a
        /// Blackboard entry, using the same key format SelectOldTeam reads.
        /// </summary>
        private bool HasTeamInBlackboardModel()
        {
            for (int i = 0; i < FTUEManager.s_numberOfCharactersForFirstFTUEBattle; ++i)
            {
                if (SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Blackboard.LongValues.ContainsKey(string.Format("Team_{0}.Slot_{1}", i, 0)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fills the friend roster from occupied character nodes at the current location. Each
        /// friend entry gets a running index that FriendCharacterSelected stores in the friend slot
        /// and SlotTapped uses as a child index.
        /// </summary>
        private IEnumerator UpdateFriendRosterVisualisation()
        {
            ClearHolder(_friendRosterContainer);
            GridLayoutGroup containerGrid = _friendRosterContainer.GetComponent<GridLayoutGroup>();
            containerGrid.cellSize = (_characterIconPrefabHolder.transform as RectTransform).sizeDelta;

            int batchCount = 10;
            // Collects every CharacterNode under the location controller, including nodes that are
            // not occupied.
            CharacterNode[] cns = LocationController.Instance.GetComponentsInChildren<CharacterNode>();
            int index = 0;
            for (int i = 0; i < cns.Length; ++i)
            {
                if (cns[i].Occupied)
                {
                    GameObject go = GameObject.Instantiate(_characterIconPrefabHolder, _friendRosterContainer);
                    go.SetActive(true);
                    go.transform.GetChild(0).gameObject.SetActive(true);
                    CharacterRosterItem item = go.transform.GetChild(0).GetComponent<CharacterRosterItem>();
                    // The index counts only occupied nodes, so it matches the entry's position
                    // among the container's children.
                    item.InitAsFriend(cns[i].CharacterId, FriendCharacterSelected, index++, 1, 1, cns[i].PlayerProfile.PlayerDiscovery.PlayerName);

                    // The batch test uses the node index, so a yield happens only when an occupied
                    // node falls on a multiple of 10.
                    if ((i + 1) % batchCount == 0) yield return null;
                }
            }
        }

        /// <summary>
        /// Hides the leader skill line for timed missions. Otherwise it shows a plain or locked
        /// label depending on whether the player's level has unlocked leader skills.
        /// </summary>
        private void UpdateLeaderSkill()
        {
            if(_timedMissionProgress != null)
            {
                _leaderSkillText.enabled = false;
                return;
            }

            if(PlayerLevelFeatures.HasUnlockedFeature(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager, LevelupFeature.LeaderSkills, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player.Level))
            {
                _leaderSkillText.enabled = true;
                _leaderSkillText.text = "Leader skill: none";
            }
            else
            {
                _leaderSkillText.enabled = true;
                _leaderSkillText.text = "Leader skill: Locked";
                // Only the locked branch sets a color; the unlocked branch leaves the text's
                // current color.
                _leaderSkillText.color = _leaderSkillLockedColor;
            }
        }

        /// <summary>
        /// Fills the info popup from the character's progression and computed stats, then places
        /// the popup next to the tapped roster entry using the canvas camera.
        /// </summary>
        private void ShowCharacterInfo(long refId, CharacterRosterItem item)
        {
            CharacterModel character = _characterInventory.GetItemByModelRef(refId);
            _infoPopup.SetActive(true);
            _infoPopupCharacterName.text = Localization.Instance.GetCharacterName(CharacterHelpers.GetCharacterVisualId(character.Id));
            _infoPopupLevel.text = "Level " + character.Progression.Level;
            for(int i = 0; i < _infoPopupRarityStars.Length; ++i)
            {
                _infoPopupRarityStars[i].enabled = i < character.Progression.Rarity;
            }
            _infoPopupId.text = character.Id;
            _infoPopupAlignmentIcon.sprite = item.GetAlignmentIcon();
            // Alignment is read from the character-class stat's final value and localized by id.
            int alignment = (int)character.StatsModel.Stats.CharacterClass.FinalValue;
            _infoPopupAlignment.text = Localization.Instance.GetCharacterAlignment(alignment);

            // Shows level as current over max, for example "12/40". This replaces the "Level" text
            // set earlier.
            _infoPopupLevel.text = character.Progression.Level + "/" + character.Progression.GetMaxLevel(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);
            _infoPopupHp.text = ((float) character.StatsModel.Stats[StatName.MaxHealth].Value).ToString(STAT_FORMAT);
            _infoPopupAtk.text = ((float) character.StatsModel.Stats[StatName.Attack].Value).ToString(STAT_FORMAT);
            _infoPopupDef.text = ((float) character.StatsModel.Stats[StatName.Defence].Value).ToString(STAT_FORMAT);
            _infoPopupSpd.text = ((float) character.StatsModel.Stats[StatName.Speed].Value).ToString(STAT_FORMAT);
            _infoPopupAtkPlus.text = ((float) character.StatsModel.Stats[StatName.MentalDamageModifier].Value).ToString(STAT_FORMAT);
            _infoPopupDefPlus.text = ((float) character.StatsModel.Stats[StatName.MentalDefence].Value).ToString(STAT_FORMAT);

            if(character.Progression.IsAtMaxLevel(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager))
            {
                _infoPopupXpBar.SetupValue(1f);
            }
            else
            {
                // XP fill is the XP earned in the current level over the XP needed for it. For
                // example, 150 of 600 gives 0.25.
                _infoPopupXpBar.SetupValue((float)character.Progression.CurrentLevelXP / (float)character.Progression.XpRequiredForLevel(character.Progression.Level, character.Progression.Rarity, SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager));
            }

            Canvas myCanvas = gameObject.GetComponentInChildren<Canvas>();
            RectTransform infoPopupTransform =_infoPopup.transform as RectTransform;
            RectTransform itemTransform = item.GetComponent<RectTransform>();
            RectTransform myCanvasTransform = myCanvas.GetComponent<RectTransform>();
            Vector3[] worldCorners = new Vector3[4];
            // GetWorldCorners returns bottom-left, top-left, top-right, bottom-right, so index 1
            // is the entry's top-left corner.
            itemTransform.GetWorldCorners(worldCorners);

            Vector2 screenCoords = RectTransformUtility.WorldToScreenPoint(Cameras[0], worldCorners[1]);
            Vector2 localPoint;
            // Converts that corner to the canvas's local space through the first canvas camera,
            // which is also used for the screen projection.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(myCanvasTransform, screenCoords, Cameras[0], out localPoint);

            // Offsets by half the popup size plus 30 units. With a centered pivot, the popup's
            // lower-left corner sits 30 units above the entry's top-left corner.
            localPoint.y += (infoPopupTransform.rect.height * 0.5f) + 30f;
            localPoint.x += (infoPopupTransform.rect.width * 0.5f);
            infoPopupTransform.anchoredPosition = localPoint;
        }

        /// <summary>
        /// The cameras that draw this popup's canvases, in hierarchy order.
        /// </summary>
        private Camera[] Cameras
        {
            get
            {
                Canvas[] canvases = GetComponentsInChildren<Canvas>(true);
                Camera[] cameras = new Camera[canvases.Length];
                for (int i = 0; i < canvases.Length; i++)
                {
                    cameras[i] = canvases[i].worldCamera;
                }

                return cameras;
            }
        }

        /// <summary>
        /// Any primary mouse press closes an open info popup. A timed mission also refreshes its
        /// expiry countdown every frame.
        /// </summary>
        private void Update()
        {
            if(Input.GetMouseButtonDown(0))
            {
                if(_infoPopup.activeSelf == true)
                {
                    _infoPopup.SetActive(false);
                }
            }
            if(_timedMissionProgress != null)
            {
                _timedMissionAvailableText.text = "Mission available: " + UXHelpers.FormatTime(_timedMissionProgress.ExpireTimeRemaining(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time));
            }
        }

        /// <summary>
        /// Returns whether any usable slot of the current team holds a character with the given
        /// definition id; the start button uses this for a required bonus character.
        /// </summary>
        private bool HasCharacter(string id)
        {
            for(int i = 0; i < _characterAmountMax; ++i)
            {
                if(_selectedCharacters[_currentTeam][i] >= 0)
                {
                    CharacterModel character = _characterInventory.GetItemByModelRef(_selectedCharacters[_currentTeam][i]);
                    if(character.Id == id)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The stat id is 1-based and maps to StatName by subtracting 1. For example, id 1 reads
        /// the first StatName value, and a bonus applies when its final value is at least the
        /// required amount.
        /// </summary>
        private bool HasStatBonus(int statId, int amount, CharacterModel character)
        {
            StatValue stat = character.StatsModel.Stats[(StatName) (statId -1)];
            if(stat != null)
            {
                if(stat.FinalValue >= amount)
                {
                    return true;
                }
            }
            return false;
        }

        // Public methods for item interactions
        //
        public void SlotTapped(int slot)
        {
            // Clear the slot, move model back
            long oldCharacter = _selectedCharacters[_currentTeam][slot];
            // Tapping an empty slot does nothing.
            if(oldCharacter < 0) return;

            // Row 0 is read because the friend slot's index is always stored in team 0's row.
            long oldCharacter2 = _selectedCharacters[0][slot];

            _selectedCharacters[_currentTeam][slot] = -1;
            // Bumps the slot's clear count, so a model still loading for this slot is discarded
            // when it arrives.
            ClearHolder(_characterSlots[slot].transform);
            _podiums[slot].GameObject.SetActive(true);
            // Slots from `_characterAmountMax` up are the friend slot. The stored value is a
            // friend roster child index, so that entry is deselected and row 0 is emptied.
            if(slot >= _characterAmountMax)
            {
                _friendRosterContainer.GetChild((int)oldCharacter2).GetComponent<CharacterRosterItem>().SetSelected(false);
                _selectedCharacters[0][slot] = -1;
            }
            else
            {
                // Regular slots deselect every roster entry whose RefId matches the removed
                // character.
                for (int i = 0; i < _characterRosterItems.Count; ++i) {
                    if (_characterRosterItems[i].Character.RefId == oldCharacter) {
                        _characterRosterItems[i].SetSelected(false);
                    }
                }
            }


            // Team contents changed, so power, start button and leader skill are recomputed.
            UpdatePowerLevel();
            UpdateStartButton();
            UpdateLeaderSkill();
        }

        public void OnLockedTeamFeatureClicked()
        {
        }

        /// <summary>
        /// Toggles the single friend slot, which is placed after the config team size. Another
        /// friend already in the slot blocks the tap. Tapping the same friend removes them, and an
        /// empty slot takes this friend and loads their model.
        /// </summary>
        private void FriendCharacterSelected(long index, CharacterRosterItem item)
        {
            int friendSlot = _config.CampaignTeamSizeMax;
            long oldCharacter = _selectedCharacters[0][friendSlot];

    
            // Only one friend may be chosen; a different friend must be removed first.
            if (oldCharacter >= 0 && oldCharacter != index)
            {
                return;
            }

            bool refIdIsAlreadyThere3 = oldCharacter == index;

            item.SetSelected(refIdIsAlreadyThere3 == false);

            // The same friend tapped again clears the slot and brings its podium back.
            if(refIdIsAlreadyThere3 == true)
            {
                _selectedCharacters[0][friendSlot] = -1;
                SingletonMonoBehaviour<AudioEventManager>.Instance.PlayEvent(_audioEventNameCharacterSelected);
                ClearHolder(_characterSlots[friendSlot].transform);
                _podiums[friendSlot].GameObject.SetActive(true);
            }
            else
            {
                // Stores the friend's list index, not a RefId, in row 0.
                _selectedCharacters[0][friendSlot] = index;
                SingletonMonoBehaviour<AudioEventManager>.Instance.PlayEvent(_audioEventNameCharacterRemoved);
                StartCoroutine(ShowCharacter(friendSlot, item.FriendCharacterId));
                _podiums[friendSlot].GameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Adds or removes a roster character on the current team. It first rejects characters
        /// outside the timed or underfire limits, then toggles the character into the first free
        /// slot or out of its current slot. Power, leader skill and start button are then refreshed
        /// even if nothing changed.
        /// </summary>
        private void CharacterSelected(long refId, CharacterRosterItem item)
        {
            int maxAmount = _config.CampaignTeamSizeMax;
            int minAmount = 0;

            // Check if we're in timed mission
            if(_timedMissionProgress != null)
            {
                // Timed missions allow up to CharacterAmount characters and also reject characters
                // outside the mission's rarity range.
                minAmount = 1;
                maxAmount = _timedMissionProgress.MissionData.CharacterAmount;

                if(item.Character.Progression.Rarity < _timedMissionProgress.MissionData.RarityMin ||
                        item.Character.Progression.Rarity > _timedMissionProgress.MissionData.RarityMax)
                {
                    return;
                }
            }

            // Underfire rejects low-rarity or wrong-alignment characters and allows up to the
            // support mission's team size.
            if(_underfireMission != null)
            {
                UnderfireMissionSharedModel.SupportMission supportMission = _underfireMission.SupportMissions[_underfireSupportMissionIndex];
                minAmount = 0;
                maxAmount = supportMission.TeamSize;

                if(item.Character.Progression.Rarity < supportMission.MinimumRarityRequirement ||
                        (supportMission.AlignmentRequirement > 0 && item.Character.GetAlignment(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager) != supportMission.AlignmentRequirement))
                {
                    return;
                }
            }

            // Only entries from the main roster are handled here; friend entries go through
            // FriendCharacterSelected.
            if(_characterRosterItems.Contains(item))
            {
                bool alreadyInTeam = false;
                // For timed missions, the character blocks a new add if it appears in any of the
                // team's five slots, including slots past the current maximum.
                if(_timedMissionProgress != null)
                {
                    for(int i = 0, n = _selectedCharacters[_currentTeam].Length; i < n; ++i)
                    {
                        if(_selectedCharacters[_currentTeam][i] == item.Character.RefId)
                        {
                            alreadyInTeam = true;
                            break;
                        }
                    }
                }
                // find free slot
                int currentCharacters = 0;
                int freeSlotIndex = -1;
                bool isSelected = false;
                int selectedSlotIndex = -1;
                // One pass over the usable slots finds the character's own slot, the count of
                // filled slots and the lowest empty slot. For example, with values [7, -1, 9] and
                // RefId 9, it finds selectedSlotIndex 2, 2 characters and freeSlotIndex 1.
                for(int i = 0; i < _characterAmountMax; ++i)
                {
                    if(_selectedCharacters[_currentTeam][i] >= 0)
                    {
                        if(_selectedCharacters[_currentTeam][i] == item.Character.RefId)
                        {
                            selectedSlotIndex = i;
                            isSelected = true;
                        }
                        currentCharacters++;
                    }
                    else if(freeSlotIndex < 0)
                    {
                        freeSlotIndex = i;
                    }
                }

                // Because && binds tighter than ||, an already-selected character is always
                // removed. Adding needs room below maxAmount, a free slot, more roster entries
                // than minAmount, and no timed-mission duplicate.
                if(currentCharacters < maxAmount && freeSlotIndex >= 0 && _characterRosterItems.Count > minAmount && !alreadyInTeam || isSelected)
                {
                    item.SetSelected(!item.IsSelected);
                    if(isSelected)
                    {
                        SingletonMonoBehaviour<AudioEventManager>.Instance.PlayEvent(_audioEventNameCharacterSelected);
                        // free the slot
                        _selectedCharacters[_currentTeam][selectedSlotIndex] = -1;
                        // clear the slot
                        ClearHolder(_characterSlots[selectedSlotIndex].transform);
                        _podiums[selectedSlotIndex].GameObject.SetActive(true);
                    }
                    else
                    {
                        SingletonMonoBehaviour<AudioEventManager>.Instance.PlayEvent(_audioEventNameCharacterRemoved);
                        // assign to slot
                        _selectedCharacters[_currentTeam][freeSlotIndex] = item.Character.RefId;
                        // instantiate model
                        StartCoroutine(ShowCharacter(freeSlotIndex, item.Character.Id));
                        // The podium is hidden while a model occupies the slot.
                        _podiums[freeSlotIndex].GameObject.SetActive(false);
                    }
                }
            }


            Debug.Log("Character selected! Id:" + refId);
            // These refreshes also run when the tap was rejected above.
            UpdatePowerLevel();
            UpdateLeaderSkill();
            UpdateStartButton();
        }

        /// <summary>
        /// Loads the character's visual model asynchronously and places it in the slot at 0.8
        /// scale. The start button is refreshed once the load callback has run, whether or not the
        /// model was kept.
        /// </summary>
        private IEnumerator ShowCharacter(int position, string characterId)
        {
            ClearHolder(_characterSlots[position].transform);
            bool ready = false;
            Transform slot = _characterSlots[position].transform;
            // ClearHolder on the line above has just recorded this slot, so the key exists. The
            // captured value is what the callback compares against.
            int clearCount = _holderClearCounts[slot];
            // The load callback may fire after a later ShowCharacter or a clear has emptied this
            // slot, so the model is added only if the slot was not cleared since the load began.
            SingletonMonoBehaviour<CharacterLoader>.Instance.LoadCharacter(CharacterHelpers.GetCharacterVisualId(characterId), (GameObject prefab) => {
                if(_holderClearCounts[slot] != clearCount)
                {
                    ready = true;
                    return;
                }
                // The prefab is instantiated unparented, with local position, rotation and scale
                // set first. SetParent with worldPositionStays false keeps those local values, so
                // the model sits at the slot origin.
                GameObject model = GameObject.Instantiate(prefab);
                model.transform.localPosition = Vector3.zero;
                model.transform.localRotation = Quaternion.identity;
                model.transform.localScale = Vector3.one * 0.8f;
                model.transform.SetParent(_characterSlots[position].transform, false);
                ready = true;
            });

            while(ready == false) yield return null;

            // Refreshes after loading because the button state may have changed while waiting, for
            // example through an energy recharge.
            UpdateStartButton();
        }

        /// <summary>
        /// Destroys every roster entry object and then any other children of the roster container.
        /// The container's clear count is bumped as well.
        /// </summary>
        private void ClearRoster()
        {
            for(int i = _characterRosterItems.Count-1; i >= 0; --i)
            {
                Destroy(_characterRosterItems[i].gameObject);
            }
            _characterRosterItems.Clear();
            ClearHolder(_rosterContainer);
        }

        /// <summary>
        /// Empties only the current team's row but clears the models of every slot, including the
        /// friend slot.
        /// </summary>
        private void ClearSelectedTeam()
        {
            for (int j = _selectedCharacters[_currentTeam].Length - 1; j >= 0; --j)
            {
                _selectedCharacters[_currentTeam][j] = -1;
            }
            for (int i = 0; i < _characterSlots.Length; ++i)
            {
                ClearHolder(_characterSlots[i].transform);
            }
        }

        /// <summary>
        /// Bumping the per-holder counter before destroying children marks the holder as cleared. A
        /// missing key reads as 0, so the first clear stores 1.
        /// </summary>
        private void ClearHolder(Transform t)
        {
            int count;
            _holderClearCounts.TryGetValue(t, out count);
            _holderClearCounts[t] = count + 1;
            for(int i = t.childCount-1; i >= 0; --i)
            {
                Destroy(t.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Drops all roster and slot content and forgets every mission reference. Called on close
        /// and on destroy so the next opening starts without a leftover mission kind.
        /// </summary>
        private void Clear()
        {
            ClearRoster();
            ClearSelectedTeam();

            _timedMissionProgress = null;
            _storyBattle = null;
            _dailyDungeonMission = null;
            _soloClueMission = null;
            _underfireMission = null;

            if(_ftueBattleDetails != null && _ftueBattleDetails.Count > 0)
            {
                _ftueBattleDetails.Clear();
            }
            _ftueBattleDetails = null;
            _ftueId = string.Empty;
        }

        /// <summary>
        /// Refreshes the timed mission's map entry, stops the energy loop and reopens the street
        /// HUD for a pending solo mission. It then clears state, releases the render texture and
        /// restores the scene cameras before the base close.
        /// </summary>
        public override void OnClose()
        {
            if(_timedMissionProgress != null && _timedMissionItem != null)
            {
                _timedMissionItem.UpdateVisuals();
            }

            // The handle is nulled so a second close does not stop the coroutine again.
            if(_energyUpdateCoroutine != null)
            {
                StopCoroutine(_energyUpdateCoroutine);
                _energyUpdateCoroutine = null;
            }

            // A solo mission that was started has already set `_soloClueMission` to null, so the
            // HUD is reopened only when the popup closes without starting.
            if(_soloClueMission != null)
            {
                SingletonMonoBehaviour<PopupManager>.Instance.Open<StreetHUD>();
            }

            Clear();

            // Frees the GPU memory of the render texture created in OnOpen.
            _renderTexture.Release();
            MainCamera.Instance.Camera.enabled = true;

            // The overlay camera stays off when the combat overlay UI rule is overridden and is
            // turned back on otherwise.
            if (SingletonMonoBehaviour<GameManager>.Instance.ShouldOverrideRegularRules("Combat", "OverlayUI"))
            {
                MainCamera.Instance.OverlayCamera.enabled = false;
            }
            else
            {
                MainCamera.Instance.OverlayCamera.enabled = true;
            }


            base.OnClose();
        }

        /// <summary>
        /// Covers destruction without OnClose, clearing state through the same path.
        /// </summary>
        private void OnDestroyed()
        {
            Clear();
        }

        /// <summary>
        /// Closing goes through the popup manager so OnClose runs.
        /// </summary>
        public void Close()
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Close<TeamSelectionPopup3D>();
        }

        /// <summary>
        /// Switches the edited team. It moves the selection frame, deselects all roster entries and
        /// reloads the new team's models into the usable slots; podiums stay visible where slots
        /// are empty.
        /// </summary>
        public void TeamButtonTapped(int team)
        {
            if(team == _currentTeam) return;
            _currentTeam = team;
            for(int i = 0; i < _teamButtonSelectedFrames.Length; ++i)
            {
                _teamButtonSelectedFrames[i].enabled = i == _currentTeam;
            }

            // Deselects everything first, because the new team may share no characters with the
            // old one.
            foreach(CharacterRosterItem cri in _characterRosterItems)
            {
                cri.SetSelected(false);
            }

            // Each usable slot is cleared, then refilled if its stored RefId matches a roster
            // entry. Empty slots (-1) match nothing and keep their podium.
            for(int i = 0; i < _characterAmountMax; ++i)
            {
                _podiums[i].GameObject.SetActive(true);
                ClearHolder(_characterSlots[i].transform);
                long id = _selectedCharacters[_currentTeam][i];
                foreach(CharacterRosterItem cri in _characterRosterItems)
                {
                    if(cri.Character.RefId == id)
                    {
                        if(team == _currentTeam)
                        {
                            cri.SetSelected(true);
                            _podiums[i].GameObject.SetActive(false);
                            StartCoroutine(ShowCharacter(i, cri.Character.Id));
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Loads saved slot RefIds from the Blackboard into all four team rows, skipping characters
        /// now reserved. Entries, podiums and models are shown only for the current team.
        /// </summary>
        private void SelectOldTeam()
        {
            Debug.Log("Selecting old team: " + _currentTeam);
            // Check saved teams
            for(int teamIndex = 0; teamIndex < _selectedCharacters.Length; ++teamIndex)
            {
                // Only slots below the current mission's team size are restored.
                for(int slotIndex = 0; slotIndex < _characterAmountMax; ++slotIndex)
                {
                    if(teamIndex == _currentTeam)
                    {
                        _podiums[slotIndex].GameObject.SetActive(true);
                    }
                    // Key format matches HasTeamInBlackboardModel, for example "Team_1.Slot_2" for
                    // team 1, slot 2.
                    string key = string.Format("Team_{0}.Slot_{1}", teamIndex, slotIndex);

                    long rosterRef;
                    if(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Blackboard.LongValues.TryGetValue(key, out rosterRef))
                    {
                        // A saved RefId with no roster entry, such as a character no longer owned,
                        // is skipped.
                        foreach(CharacterRosterItem item in _characterRosterItems)
                        {
                            if(item.Character.RefId == rosterRef)
                            {
                                // A reserved character leaves its slot empty rather than being
                                // restored.
                                if(item.Character.IsReserved == false) // Check if the previously selected character is in hospital or in a mission
                                {
                                    _selectedCharacters[teamIndex][slotIndex] = rosterRef;
                                    if(teamIndex == _currentTeam)
                                    {
                                        item.SetSelected(true);
                                        _podiums[slotIndex].GameObject.SetActive(false);
                                        StartCoroutine(ShowCharacter(slotIndex, item.Character.Id));
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void ClearSavedTeam()
        {
        }

        /// <summary>
        /// Stores the current team row through a command and publishes the team leader's id, level
        /// and rarity to the player info.
        /// </summary>
        private void SaveTeam()
        {
            // The whole row, including -1 entries, is handed to the command with the team index.
            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new StoreTeamCompositionCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Blackboard, _currentTeam, _selectedCharacters[_currentTeam]));

            // The first filled slot is the team leader. SaveTeam runs only after StartMission has
            // checked that at least one character is chosen, so a filled slot is always found.
            long leaderRef = _selectedCharacters[_currentTeam][0];
            for(int i = 1; i < _characterAmountMax && leaderRef < 0; ++i)
            {
                leaderRef = _selectedCharacters[_currentTeam][i];
            }
            // The leader is looked up through the model's inventory reference rather than the
            // `_characterInventory` field.
            CharacterModel leaderCharacter = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.CharacterInventoryDynamic.Ref.GetItemByModelRef(leaderRef);
            SingletonMonoBehaviour<GameManager>.Instance.PlayerInfoController.UpdatePlayerInfo((Model.Discovery.PlayerDataInfoDiscovery info) => {
                    info.LeaderCharacterId = leaderCharacter.Id;
                    info.LeaderCharacterLevel = leaderCharacter.Progression.Level;
                    info.LeaderCharacterRarity = leaderCharacter.Progression.Rarity;
            }, true);
        }

        /// <summary>
        /// Selects the first roster entries, up to the first-FTUE-battle character count, by
        /// calling CharacterSelected as if each were tapped. A roster shorter than that count
        /// selects what exists.
        /// </summary>
        private void PreSelectTeam()
        {
            for(int i = 0; i < FTUEManager.s_numberOfCharactersForFirstFTUEBattle; ++i)
            {
                if(i < _rosterContainer.childCount)
                {
                    CharacterRosterItem cri = _rosterContainer.GetChild(i).GetComponentInChildren<CharacterRosterItem>();
                    if(cri != null)
                    {
                        CharacterSelected(cri.Character.RefId, cri);
                    }
                }
            }
        }

        /// <summary>
        /// Validates the current team and sends it off by mission kind: timed starts by command,
        /// underfire joins by command and waits, and daily, solo, FTUE and story save the team and
        /// load a combat scene. Any failed check returns without starting.
        /// </summary>
        public void StartMission()
        {
            int selectedCharacterCount = 0;
            for(int i = 0; i < _characterAmountMax; ++i)
            {
                if(_selectedCharacters[_currentTeam][i] >= 0)
                {
                    ++selectedCharacterCount;
                }
            }

            // An empty team cannot start a mission.
            if(selectedCharacterCount < 1)
            {
                return;
            }

            // check if characters are still avaliable
            List<long> selectedTeam = new List<long>();
            // Gathers the RefIds of usable slots in slot order. Only slots below
            // `_characterAmountMax` are included, so a friend slot is not part of this list.
            for(int i = 0; i < _characterAmountMax; ++i)
            {
                if(_selectedCharacters[_currentTeam][i] >= 0)
                {
                    CharacterModel character = _characterInventory.GetItemByModelRef(_selectedCharacters[_currentTeam][i]);
                    // A character reserved since selection, for example sent on another mission,
                    // cancels the start.
                    if(character.IsReserved)
                    {
                        return;
                    }
                    if(_timedMissionProgress != null)
                    {
                        if(character.Progression.Rarity < _timedMissionProgress.MissionData.RarityMin ||
                                character.Progression.Rarity > _timedMissionProgress.MissionData.RarityMax)
                        {
                            return;
                        }
                    }
                    selectedTeam.Add(character.RefId);
                }
            }

            // Check if user can afford the mission
            if(_storyBattle != null && _soloClueMission == null)
            {
                // Story cost is re-checked here because funds may have changed since the button
                // was enabled.
                bool CanAfford = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.CanAfford(_storyBattle[0].CostType, _caseProgressionModel.GetCost(_storyBattle[0], _caseProgressionModel.Difficulty), SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time);
                if(!CanAfford) return;
            }

            if(_dailyDungeonMission != null)
            {
                bool CanAfford = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.CanAfford(_dailyDungeonMission.Data.CostType, _dailyDungeonMission.Data.Cost, SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time);
                if(!CanAfford) return;
            }

            // Dispatch order here is timed, underfire, daily, solo, FTUE, then story, which
            // differs from the order UpdateVisualization uses to pick a layout.
            if(_timedMissionProgress != null)
            {
                ClearSavedTeam();
                // Timed missions start without a combat scene; the command takes the team, the
                // mission ref and the models it changes.
                SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new BeginTimedMissionCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player, _timedMissionProgress.RefId, selectedTeam, _timedMissionModel, _characterInventory, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier));
                _timedMissionItem.UpdateVisuals();
                Close();
            }
            else if(_underfireMission != null)
            {
                // Underfire teams join through a command, and the popup stays open until the join
                // shows up in the mission's participants.
                ClearSavedTeam();
                StartCoroutine(SendTeamToUnderfireMission(selectedTeam));
            }
            else if(_dailyDungeonMission != null)
            {
                // Battle missions save the team before the scene load replaces the current scene.
                SaveTeam();
                StartCoroutine(LoadDailySceneAndStartCombat(selectedTeam));
            }
            else if(_soloClueMission != null)
            {
                SaveTeam();
                StartCoroutine(LoadSoloSceneAndStartCombat(selectedTeam));
            }
            else if(_ftueBattleDetails != null && _ftueBattleDetails.Count > 0)
            {
                SaveTeam();
                StartCoroutine(WaitForFrameAndLoadFTUEBattleAndStartCombat(selectedTeam));
            }
            else if(_storyBattle != null)
            {
                SaveTeam();
                StartCoroutine(LoadCampaingSceneAndStartCombat(selectedTeam));
            }
            // Stops FPS recording after any start path, including the asynchronous ones still
            // loading.
            FpsStatistics.Instance.StopRecording();
        }

        /// <summary>
        /// Closes the map and HUD popups, shows the loading screen, loads the dungeon's own scene
        /// and only then begins the daily mission.
        /// </summary>
        private IEnumerator LoadDailySceneAndStartCombat(List<long> selectedTeam)
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Close<DailyDungeonListPopup>();
            SingletonMonoBehaviour<PopupManager>.Instance.Close<MapInfoPopup>();
            SingletonMonoBehaviour<PopupManager>.Instance.Close<MapPopup>();
            SingletonMonoBehaviour<PopupManager>.Instance.Close<StreetHUD>();

            SingletonMonoBehaviour<GameManager>.Instance.SetLoadingState(Localization.Instance.GetText("LOC_LOADING_BATTLE"));
            SingletonMonoBehaviour<PopupManager>.Instance.Open<LoadingScreen>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive);

            // Marks combat as a new battle rather than a resumed one before the scene loads.
            CombatVisualization.resume = false;
            // The begin command runs after the scene and combat logic are loaded, so combat starts
            // in the new scene.
            yield return LoadCombatScene(_dailyDungeonMission.Data.SceneName);

            //Extra/special info required for daily missions
            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new BeginDailyMissionCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel, selectedTeam, _dailyDungeonModel, _dailyDungeonMission.RefId, _characterInventory, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier, _dailyDungeonMission.Data.SceneName));

            Close();
        }

        private IEnumerator WaitForFrameAndLoadFTUEBattleAndStartCombat(List<long> selectedTeam)
        {
            // Defers the FTUE scene load until the end of the current frame before starting the
            // actual load coroutine.
            yield return new WaitForEndOfFrame();
            StartCoroutine(LoadFTUEBattleSceneAndStartCombat(selectedTeam));
        }

        private IEnumerator LoadFTUEBattleSceneAndStartCombat(List<long> selectedTeam)
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Close<StreetHUD>();

            SingletonMonoBehaviour<GameManager>.Instance.SetLoadingState(Localization.Instance.GetText("LOC_LOADING_BATTLE"));
            SingletonMonoBehaviour<PopupManager>.Instance.Open<LoadingScreen>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive);

            // The arena of the first FTUE battle entry decides the scene.
            string scene = _ftueBattleDetails[0].ArenaLocation;

            CombatVisualization.resume = false;
            yield return LoadCombatScene(scene);

            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new BeginFTUECombatCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel, selectedTeam, _ftueId, _characterInventory, _ftueBattlesModel, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier, scene));

            Close();
        }
        
        /// <summary>
        /// Picks a battle scene for the current location, records the visited node's leader, marks
        /// the node's character as on a mission, loads the scene and begins combat.
        /// </summary>
        private IEnumerator LoadSoloSceneAndStartCombat(List<long> selectedTeam)
        {
            // Seeding with the mission's seed makes the same solo mission always pick the same
            // scene from the same list.
            System.Random random = new System.Random(_soloClueMission.RandomSeed);

            SingletonMonoBehaviour<PopupManager>.Instance.Close<StreetHUD>();

            SingletonMonoBehaviour<GameManager>.Instance.SetLoadingState(Localization.Instance.GetText("LOC_LOADING_BATTLE"));
            SingletonMonoBehaviour<PopupManager>.Instance.Open<LoadingScreen>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive);

            string scene = _battleScenes[random.Next(_battleScenes.Length)];
            CombatVisualization.resume = false;

            // The friend leader's data is read before CharacterStartsMission runs. Level and
            // rarity are raised to at least 1.
            string charId = LocationController.Instance.WasSelectedNode.PlayerProfile.PlayerDiscovery.LeaderCharacterId;
            int charLevel = Mathf.Max(1, LocationController.Instance.WasSelectedNode.PlayerProfile.PlayerDiscovery.LeaderCharacterLevel);
            int charRarity = Mathf.Max(1, LocationController.Instance.WasSelectedNode.PlayerProfile.PlayerDiscovery.LeaderCharacterRarity);
            LocationController.Instance.CharacterStartsMission();

            yield return LoadCombatScene(scene);

            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new BeginCombatCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel, selectedTeam, _soloClueMission, _characterInventory, _soloClueModel, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier, scene, charId, charLevel, charRarity));

            // Cleared before Close so OnClose does not reopen the street HUD.
            _soloClueMission = null;
            Close();
        }

        /// <summary>
        /// Loads a random battle scene for the current location and begins either the FTUE campaign
        /// variant or the regular campaign mission.
        /// </summary>
        private IEnumerator LoadCampaingSceneAndStartCombat(List<long> selectedTeam)
        {
            // Seeded from pipeline time cast to int, so the pick varies between starts.
            System.Random random = new System.Random((int)SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time);

            SingletonMonoBehaviour<PopupManager>.Instance.Close<StreetHUD>();
            SingletonMonoBehaviour<PopupManager>.Instance.Close<MapInfoPopup>();
            SingletonMonoBehaviour<PopupManager>.Instance.Close<MapPopup>();
            SingletonMonoBehaviour<GameManager>.Instance.SetLoadingState(Localization.Instance.GetText("LOC_LOADING_BATTLE"));
            SingletonMonoBehaviour<PopupManager>.Instance.Open<LoadingScreen>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive);

            string scene = _battleScenes[random.Next(_battleScenes.Length)];
            CombatVisualization.resume = false;

            yield return LoadCombatScene(scene);

            // The FTUE variant is used while the FTUE should play and is not yet complete; it also
            // receives the FTUE model.
            if (SingletonMonoBehaviour<FTUEManager>.Instance.ShouldPlayFTUE && !SingletonMonoBehaviour<FTUEManager>.Instance.IsFTUEComplete())
            {
                // FTUE
                SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new BeginFTUECampaignMissionCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel, selectedTeam, _caseContainerModel, _characterInventory, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier, scene, _ftueModel));
            }
            else
            {
                SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new BeginCampaignMissionCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel, selectedTeam, _caseContainerModel, _characterInventory, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier, scene));
            }

            Close();
        }
        /// <summary>
        /// Downloads the scene's asset bundles first if needed. It then replaces the current scene
        /// with the battle scene and adds the shared combat logic scene on top, and logs battery
        /// level for analytics.
        /// </summary>
        private IEnumerator LoadCombatScene(string scene)
        {
            // When bundles are missing, a download popup is opened and this coroutine polls every
            // frame until the download callback clears the flag.
            if(AssetBundleManager.Instance.HasAssetBundlesForAsset(scene) == false)
            {
                bool downloading = true;
                SingletonMonoBehaviour<PopupManager>.Instance.Open<DownloadPopup>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive, (DownloadPopup popup) => {
                        popup.DownloadAssets(new string[]{scene}, () => {
                            downloading = false;
                        });
                });
                while(downloading)
                {
                    yield return null;
                }
            }

            Debug.Log("Loading Battle Scene:" + scene);
            // Single mode unloads the current scenes, so everything after this point runs in the
            // battle scene.
            yield return AssetBundleManager.Instance.LoadSceneAsync(scene, LoadSceneMode.Single);

            Debug.Log("Loading combat logic scene");

            // Combat logic is loaded additively so it coexists with the battle scene loaded just
            // before.
            yield return SceneManager.LoadSceneAsync("Combat_Logic", LoadSceneMode.Additive);
            Debug.Log("Combat Scene loading complete");
            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new BatteryLevelAnalyticsCommand(DeviceInfoHelper.GetBatteryLevel()));
        }

        /// <summary>
        /// Sends the join command, then polls every half second until the local player's id appears
        /// in the mission's participants, animating the cost text as a status line before closing.
        /// </summary>
        private IEnumerator SendTeamToUnderfireMission(List<long> selectedTeam)
        {
            Debug.Log("ModelId: " + _underfireMission.ModelId);
            // The support mission index is passed 1-based, so index 0 is sent as 1.
            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new JoinUnderfireMissionCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player, _characterInventory, _socialMissionsModel, _underfireMission.ModelId, selectedTeam, _underfireSupportMissionIndex + 1));

            int counter = 0;
            // The loop ends only once the participant list contains the player's public id; it has
            // no time limit.
            while(_underfireMission.Participants.FindIndex((Pegasus.Model.Missions.UnderfireMissionSharedModel.Participant item) => {
                        return item.PlayerId == SingletonMonoBehaviour<GameManager>.Instance.Pipeline.PublicId;
                        }) < 0)
            {
                _startButtonCostText.text = "Sending team ";
                for(int i = 1; i < counter++ % 3; ++i)
                {
                    _startButtonCostText.text += ".";
                }
                yield return new WaitForSeconds(0.5f);
            }

            Close();
        }

        /// <summary>
        /// Refreshes the energy meter and start button at each Gas recharge while the popup is
        /// active and energy is below max. It ends once energy is full.
        /// </summary>
        private IEnumerator EnergyUpdateCoroutine()
        {
            CashierModel cashier = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier;
            while(gameObject.activeInHierarchy && cashier.GetCurrencyAmount(CurrencyType.Gas, SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time) < cashier.GetCurrencyMax((int)CurrencyType.Gas))
            {
                long nextUpdate = cashier.GetTimeToNextRecharge(CurrencyType.Gas, SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time);
                // Recharge time is in milliseconds. For example, 90000 gives a 90-second wait
                // before the next refresh.
                float seconds = nextUpdate / 1000f;
                yield return new WaitForSeconds(seconds);
                UpdateEnergyMeter();
                UpdateStartButton();
            }
        }
    }
}
