/*
 * A team-selection popup for several mission modes: timed missions, underfire support missions,
 * daily dungeons, solo clue fights and story campaign battles. OnOpen subscribes to seven player
 * models and starts WaitForModels. Once every model has arrived, that coroutine builds the roster
 * and the mission panel and restores the previously saved team. Which mode is active depends on
 * which mission field is non-null. An Init overload sets that field. Every mode-dependent method
 * checks the fields in the same order: timed, underfire, daily, solo, story. Selecting a character
 * moves its roster item between the roster list and the selected list. StartMission then
 * re-validates the team, may save or clear it in PlayerPrefs, and either runs a command or loads a
 * battle scene before running one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Brivatec.Sdk.Math;
using QuareTor.Sdk.Audio;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.Utils;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Combat;
using Pegasus.Model;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Pegasus.Model.Character;
using Pegasus.Model.Combat;
using Pegasus.Model.Discovery;
using Pegasus.Model.Missions;
using Pegasus.UX.CharacterRoster;
using Spine.Unity;
using TMPro;
using Random = System.Random;

namespace Pegasus.UX.Popup
{
    public class TeamSelectionPopup2 : PopupBase
    {
        private const string _audioEventNameCharacterSelected = "Common/UI/UI_SelectObject";
        private const string _audioEventNameCharacterRemoved = "Common/UI/UI_SelectAction";

        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private TextMeshProUGUI _timedMissionItemName;
        [SerializeField] private TextMeshProUGUI _timedMissionTime;
        [SerializeField] private TextMeshProUGUI _timedMissionDescription;
        [SerializeField] private TextMeshProUGUI _timedMissionTargetName;
        [SerializeField] private TextMeshProUGUI _timedMissionTargetLevel;
        [SerializeField] private GameObject[] _timedMissionTargetRarity;
        [SerializeField] private GameObject _targetContainer;
        [SerializeField] private CharacterRosterItem _targetRoster;
        [SerializeField] private RewardItem _normalReward;
        [SerializeField] private RewardItem _bonusReward1;
        [SerializeField] private RewardItem _bonusReward2;
        [SerializeField] private TextMeshProUGUI _leaderSkillBonus;
        [SerializeField] private Button _buttonStart;
        [SerializeField] private TextMeshProUGUI _buttonStartText;
        [SerializeField] private TextMeshProUGUI _costAmount;
        [SerializeField] private TextMeshProUGUI _costType;
        [SerializeField] private RectTransform _progressBar;
        [SerializeField] private GameObject _timedMissionInfo;
        [SerializeField] private Image[] _requiredAlignmentIcons;
        [SerializeField] private GameObject _characterIconPrefab;
        [SerializeField] private Transform _rosterContainer;
        [SerializeField] private Transform _selectedTeamContainer;

        private CharacterInventoryModel _characterInventory;
        private List<CharacterModel> _characterRoster;
        /// <summary>
        /// Roster items not in the team. Every item is in exactly one of this list and
        /// _selectedCharacters, and CharacterSelected uses membership here to decide whether a
        /// click adds or removes the character.
        /// </summary>
        private List<CharacterRosterItem> _characterRosterItems = new List<CharacterRosterItem>();
        /// <summary>
        /// The chosen team, in pick order. Index 0 is treated as the leader by UpdateLeaderSkill
        /// and SaveTeam.
        /// </summary>
        private List<CharacterRosterItem> _selectedCharacters = new List<CharacterRosterItem>();
        private TimedMissionProgress _timedMissionProgress;
        private TimedMissionModel _timedMissionModel;
        private MapInfoPopup _timedMissionItem;
        private CaseContainerModel _caseContainerModel;
        private CaseProgressionModel _currentCase;
        /// <summary>
        /// Set whenever the case container has a current case, whatever the mode, so it can be
        /// non-null next to another mission. This is why story handling is always checked last, or
        /// explicitly excludes solo clue.
        /// </summary>
        private List<StoryBattles> _storyBattle;
        private DailyDungeonModel _dailyDungeonModel;
        private DailyDungeonMission _dailyDungeonMission;
        private SoloClueMission _soloClueMission;
        private SoloClueModel _soloClueModel;
        private LocationModel _locationModel;
        private SocialMissionsModel _socialMissions;
        private UnderfireMissionSharedModel _underfireMission;
        /// <summary>
        /// Zero-based index into the underfire mission's SupportMissions list; it is sent one-based
        /// when joining.
        /// </summary>
        private int _underfireSupportMissionIndex;
        private Config _config;
        [SerializeField] private GameObject[] _characterSlots;
        [SerializeField] private GameObject _soloClueEnemyContainer;
        [SerializeField] private GameObject[] _soloClueWaves;
        [SerializeField] private TextMeshProUGUI[] _soloClueWaveTitles;
        [SerializeField] private TextMeshProUGUI _requiredLeaderText;
        [SerializeField] private GameObject _requiredLeaderPlaceholder;
        /// <summary>
        /// Enemy display slots under _soloClueEnemyContainer, four per wave, addressed as wave * 4
        /// + position.
        /// </summary>
        private List<CharacterRosterItem> _soloClueEnemies = new List<CharacterRosterItem>();
        [SerializeField] private float _soloClueWaveChangeTime = 2.0f;
        /// <summary>
        /// Seconds left before Update shows the next solo clue wave; Init resets it to
        /// _soloClueWaveChangeTime.
        /// </summary>
        private float _soloClueWaveTimer = 1.0f;
        private int _soloClueCurrentWave;
        /// <summary>
        /// Battle scene names for the player's current map location. Solo clue and campaign battles
        /// pick one of them at random.
        /// </summary>
        private string[] _battleScenes;

        public override void OnOpen()
        {
            // Clears the spawned roster items and mode state if the popup object is destroyed
            // without being closed.
            Destroyed += OnDestroyed;
            PegasusModel pm = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel;
            // Only the first ConfigList entry is used; it supplies the default team size limit
            // read in CharacterSelected.
            _config = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<ConfigList>("BinaryGed/ConfigList")[0];
            // Each subscription only stores its model in a field. WaitForModels polls those
            // fields, so the callbacks may arrive in any order and over any number of frames.
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<CharacterInventoryModel>(
                pm.CharacterInventoryDynamic, CharacterInventoryLoaded);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<TimedMissionModel>(
                pm.TimedMissionsDynamic, TimedMissionLoaded);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<CaseContainerModel>(
                pm.CaseContainerDynamic, CaseContainerLoaded);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<DailyDungeonModel>(
                pm.DailyDungeonDynamic, DailyDungeonLoaded);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<SoloClueModel>(
                pm.SoloClueModelDynamic, SoloClueLoaded);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<LocationModel>(
                pm.LocationModelDynamic, LocationModelLoaded);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<SocialMissionsModel>(
                pm.SocialMissonsModelDynamic, SocialMissionsModelLoaded);

            // The mode fields set by an Init overload are read only after this wait finishes. Init
            // must therefore have been called by the time all models have loaded.
            StartCoroutine(WaitForModels());
        }

        /// <summary>
        /// Prepares solo clue mode. The wave views are reset to visible and titled with one-based
        /// numbers, so the first wave reads as wave 1. The timer and wave index are reset so that
        /// cycling restarts at wave 0.
        /// </summary>
        public void Init(SoloClueMission soloClueMission)
        {
            _soloClueMission = soloClueMission;
            
            _soloClueEnemies.Clear();
            for (int i = 0; i < _soloClueWaves.Length; i++)
            {
                _soloClueWaves[i].SetActive(true);
                _soloClueWaveTitles[i].text = Localization.Instance.GetText("LOC_UI_TEAMSELECTION_WAVE{current}", i + 1);
            }

            // Collects the enemy slot components under the container in hierarchy order. That
            // order is what the wave * 4 + position indexing in UpdateVisualization relies on.
            var soloClueEnemies = _soloClueEnemyContainer.GetComponentsInChildren<CharacterRosterItem>();
            for (int i = 0; i < soloClueEnemies.Length; i++)
            {
                soloClueEnemies[i].gameObject.SetActive(true);
                _soloClueEnemies.Add(soloClueEnemies[i]);
            }

            _soloClueWaveTimer = _soloClueWaveChangeTime;
            _soloClueCurrentWave = 0;
        }

        /// <summary>
        /// Sets timed mission mode. The map item is kept so that its visuals can be refreshed after
        /// the mission starts or the popup closes.
        /// </summary>
        public void Init(TimedMissionProgress timedMission, MapInfoPopup timedMissionItem)
        {
            _timedMissionItem = timedMissionItem;
            _timedMissionProgress = timedMission;
            Debug.Log("SREFID:"+_timedMissionProgress.RefId);
        }

        public void Init(DailyDungeonMission dailyDungeonMission)
        {
            _dailyDungeonMission = dailyDungeonMission;
        }

        /// <summary>
        /// Sets underfire mode for one support mission; the index picks that mission's team size.
        /// </summary>
        public void Init(UnderfireMissionSharedModel underfireMission, int supportMissionIndex)
        {
            _underfireMission = underfireMission;
            _underfireSupportMissionIndex = supportMissionIndex;
        }

        /// <summary>
        /// In solo clue mode, cycles the visible wave every _soloClueWaveChangeTime seconds and
        /// wraps with modulo over the opponent wave count. Example: with 3 waves and 2 seconds, the
        /// view shows wave 0, then 1, then 2, then 0 again.
        /// </summary>
        public void Update()
        {
            if (_soloClueMission != null)
            {
                _soloClueWaveTimer -= Time.deltaTime;
                if (_soloClueWaveTimer <= 0)
                {
                    // The modulo uses Opponents.Count, while the loop below toggles every wave
                    // view. Views beyond the opponent count are therefore always hidden once
                    // cycling starts.
                    _soloClueCurrentWave = (_soloClueCurrentWave + 1) % _soloClueMission.Opponents.Count;
                    for (int i = 0; i < _soloClueWaves.Length; i++)
                    {
                        _soloClueWaves[i].SetActive(i == _soloClueCurrentWave);
                    }
                    _soloClueWaveTimer = _soloClueWaveChangeTime;
                }
            }
        }

        private IEnumerator WaitForModels()
        {
            yield return new WaitUntil(AllModelsLoaded);

            Debug.Log("Model loaded!");
            // The roster list is the inventory's own list, so sorting it here reorders the
            // inventory model's list in place.
            _characterRoster = _characterInventory.Inventory;
            _characterRoster.Sort();
            UpdateVisualization();
            if (_storyBattle != null || _dailyDungeonMission != null || _soloClueMission != null)
            {
                UpdateLeaderSkill();
            }

            // A saved team is restored in every mode except timed missions. For timed missions the
            // team is not restored, and StartMission clears any saved team.
            if (_timedMissionProgress == null)
            {
                SelectOldTeam();
            }
        }

        /// <summary>
        /// True only when every one of the seven subscribed models has been delivered; used as the
        /// WaitUntil predicate.
        /// </summary>
        private bool AllModelsLoaded()
        {
            return _locationModel != null &&
                   _characterInventory != null
                   && _timedMissionModel != null
                   &&  _caseContainerModel != null
                   && _dailyDungeonModel != null
                   && _soloClueModel != null
                   && _socialMissions != null;
        }

        private void LocationModelLoaded(LocationModel model)
        {
            _locationModel = model;
            // Looks up the current map location in content data and caches its battle scenes for
            // the later random scene choice.
            MapLocations location = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<MapLocationsList>("BinaryGed/MapLocationsList").Find(id => id.Id == _locationModel.CurrentLocationId);
            _battleScenes = location.GetBattleScenes();
        }

        private void SocialMissionsModelLoaded(SocialMissionsModel model)
        {
            _socialMissions = model;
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

        private void CaseContainerLoaded(CaseContainerModel model)
        {
            _caseContainerModel = model;

            // Story mission data is loaded only when a case is in progress, meaning the id is
            // positive. Otherwise _currentCase and _storyBattle stay null, and story mode is never
            // chosen.
            if (model.CurrentCaseId > 0)
            {
                _currentCase = _caseContainerModel.GetCurrentCase(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);
                _storyBattle = model.GetCurrentCase(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager).GetCurrentMission(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);
            }
        }

        /// <summary>
        /// Rebuilds the roster, leader label and start button, resets shared widgets to their
        /// defaults, and then fills the panel for the active mode. The branch order gives timed
        /// missions priority over the rest, and story battles come last.
        /// </summary>
        private void UpdateVisualization()
        {
            UpdateRosterVisualisation();
            UpdateLeaderSkill();
            UpdateStartButton();
            
            _normalReward.gameObject.SetActive(true);
            _bonusReward1.gameObject.SetActive(true);
            _bonusReward2.gameObject.SetActive(true);
            
            _targetContainer.SetActive(true);
            _soloClueEnemyContainer.SetActive(false);
            _requiredLeaderText.enabled = false;
            _requiredLeaderPlaceholder.SetActive(false);

            if (_timedMissionProgress != null)
            {
                _timedMissionInfo.SetActive(true);
                _costAmount.text = string.Empty;
                _costType.text = string.Empty;
                _title.text = Localization.Instance.GetText("LOC_UI_TEAM_SELECTION");
                _timedMissionItemName.text = Localization.Instance.GetTimedMissionName(_timedMissionProgress.MissionId);
                _timedMissionTime.text = UXHelpers.FormatTime(_timedMissionProgress.Duration);
                _timedMissionDescription.text = Localization.Instance.GetTimedMissionDescription(_timedMissionProgress.MissionId);
                _timedMissionTargetName.text = Localization.Instance.GetCharacterName(_timedMissionProgress.MissionTartgetId);
                _timedMissionTargetLevel.text = string.Empty;
                // Shows one rarity icon per required minimum rarity level. Example: with RarityMin
                // 3, icons 0 to 2 are active and the rest are hidden.
                for (int i = 0; i < _timedMissionTargetRarity.Length; i++)
                {
                    _timedMissionTargetRarity[i].SetActive(i < _timedMissionProgress.MissionData.RarityMin);
                }

                _normalReward.gameObject.SetActive(true);

                // Each timed mission has three reward entries: normal, low-bonus and high-bonus.
                // Only the first item of each entry is displayed.
                RewardEntry rewardEntry = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetRewardEntryById(_timedMissionProgress.RewardEntryId);
                RewardEntry bonusEntry1 = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetRewardEntryById(_timedMissionProgress.RewardEntryIdLowBonus);
                RewardEntry bonusEntry2 = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.GetRewardEntryById(_timedMissionProgress.RewardEntryIdHighBonus);

                SetReward(_normalReward, rewardEntry.RewardItems[0]);
                SetReward(_bonusReward1, bonusEntry1.RewardItems[0]);
                SetReward(_bonusReward2, bonusEntry2.RewardItems[0]);
                
                int requiredBonusId = _timedMissionProgress.MissionData.BonusAlignmentId;

                // BonusAlignmentId is one-based here. An id of 2 shows icon index 1, and an id of
                // 0 shows no icon.
                for (int i = 0; i < _requiredAlignmentIcons.Length; i++)
                {
                    _requiredAlignmentIcons[i].gameObject.SetActive(i == requiredBonusId - 1);
                }

                //setup character slots
                int amount = _timedMissionProgress.MissionData.CharacterAmount;
                // Only as many team slot frames are shown as the mission allows; with
                // CharacterAmount 2, slots 0 and 1 are visible.
                for (int i = 0; i < _characterSlots.Length; i++)
                {
                    _characterSlots[i].SetActive(i < amount);
                }

                // When a specific character is required, the label and the placeholder slot stay
                // visible until CharacterSelected sees that character picked.
                if (_timedMissionProgress.MissionData.CharacterRequired)
                {
                    _requiredLeaderText.enabled = true;
                    _requiredLeaderText.text = Localization.Instance.GetCharacterName(_timedMissionProgress.MissionData.CharacterBonus) + " Required";
                    _requiredLeaderPlaceholder.SetActive(true);
                }
            }
            else if (_underfireMission != null)
            {
                _timedMissionInfo.SetActive(true);
                _costAmount.text = string.Empty;
                _costType.text = string.Empty;
                _title.text = Localization.Instance.GetText("LOC_UI_TEAM_SELECTION");
                _timedMissionItemName.text = "Underfire Mission";
                _timedMissionTime.text = UXHelpers.FormatTime(_underfireMission.Duration);
                _timedMissionDescription.text = "Description.";
                _timedMissionTargetName.text = "Target";
                _timedMissionTargetLevel.text = string.Empty;
                for (int i = 0; i < _timedMissionTargetRarity.Length; i++)
                {
                    _timedMissionTargetRarity[i].SetActive(i < _underfireMission.RarityMin);
                }

                //setup character slots
                int amount = _underfireMission.SupportMissions[_underfireSupportMissionIndex].TeamSize;
                for (int i = 0; i < _characterSlots.Length; i++)
                {
                    _characterSlots[i].SetActive(i < amount);
                }
            }
            else if (_dailyDungeonMission != null)
            {
                _timedMissionInfo.SetActive(false);
                _targetContainer.SetActive(false);
                _costAmount.text = _dailyDungeonMission.Data.Cost.ToString();
                _costType.text = Localization.Instance.GetCurrencyName(_dailyDungeonMission.Data.CostType);
                _title.text = Localization.Instance.GetText("LOC_UI_TEAM_SELECTION");
                _timedMissionItemName.text = Localization.Instance.GetDailyDungeonName(_dailyDungeonMission.Data.DungeonId, _dailyDungeonMission.Data.Difficulty);
                _timedMissionTime.text = Localization.Instance.GetDailyDungeonDifficulty(_dailyDungeonMission.Data.Difficulty);
                _timedMissionDescription.text = Localization.Instance.GetText("LOC_UI_MISSION_WAVES{amount}", _dailyDungeonMission.Waves.Count);
                _normalReward.gameObject.SetActive(false);
                //setup character slots
                int amount = 3;
                // Daily dungeons always show three team slots, and their normal reward widget is
                // hidden.
                for (int i = 0; i < _characterSlots.Length; i++)
                {
                    _characterSlots[i].SetActive(i < amount);
                }
            }
            else if (_soloClueMission != null)
            {
                _costAmount.text = _soloClueMission.Cost.ToString();
                _costType.text = Localization.Instance.GetCurrencyName(_soloClueMission.CostType);
                _title.text = Localization.Instance.GetText("LOC_UI_TEAM_SELECTION");
                _timedMissionItemName.text = Localization.Instance.GetText("LOC_MAP_INFO_POPUP_CLUE");
                // The same difficulty text lookup as daily dungeons is used, with the solo
                // difficulty shifted by one.
                _timedMissionTime.text = Localization.Instance.GetDailyDungeonDifficulty(_soloClueMission.GetDifficulty()+1);
                _timedMissionDescription.text = Localization.Instance.GetText("LOC_UI_MISSION_WAVES{amount}", _soloClueMission.Opponents.Keys.Count);
                _targetContainer.SetActive(false);
                _timedMissionInfo.SetActive(false);

                var reward = _soloClueMission.Rewards[0];
                SetReward(_normalReward, reward);
                _normalReward.gameObject.SetActive(false);
                _bonusReward1.gameObject.SetActive(false);
                _bonusReward2.gameObject.SetActive(false);

                
                int amount = 3;
                for (int i = 0; i < _characterSlots.Length; i++)
                {
                    _characterSlots[i].SetActive(i < amount);
                }

                CharactersList s = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList");
                int count = s.Count;

                // All enemy slots are hidden first. Only slots that match an opponent id from
                // content data are re-shown, so unknown ids leave their slot empty.
                for (int i = 0; i < _soloClueEnemies.Count; i++)
                {
                    _soloClueEnemies[i].gameObject.SetActive(false);
                }
                // Waves 0 to 2 are checked. Each opponent goes to slot wave * 4 + position; for
                // example, the second enemy of wave 1 lands in slot 5.
                for (int i = 0; i < 3; i++)
                {
                    if (_soloClueMission.Opponents.ContainsKey(i))
                    {
                        for (int c = 0; c < _soloClueMission.Opponents[i].Count; c++)
                        {
                            string id = _soloClueMission.Opponents[i][c];
                            // Linear search through the character content list for the opponent's
                            // class id; the search stops at the first match.
                            for (int Idx = 0; Idx < count; Idx++)
                            {
                                if (s[Idx].Id == id)
                                {
                                    _soloClueEnemies[i * 4 + c].InitAsEnemy(id, s[Idx].ClassId);
                                    _soloClueEnemies[i * 4 +c].gameObject.SetActive(true);
                                    break;
                                }
                            }
                        }
                    }
                }
                
                // Hides waves 1 and 2 so that only wave 0 shows until Update's timer advances the
                // view.
                _soloClueWaves[1].SetActive(false);
                _soloClueWaves[2].SetActive(false);
                _soloClueEnemyContainer.SetActive(true);
            }
            else if (_storyBattle != null)
            {
                _timedMissionInfo.SetActive(false);
                // Cost and wave count come from the current case's mission list. Entry 0 supplies
                // the cost type, names and target.
                _costAmount.text = _currentCase.GetCost(_storyBattle[0], _currentCase.Difficulty).ToString();
                _costType.text = Localization.Instance.GetCurrencyName(_storyBattle[0].CostType);
                
                _title.text = Localization.Instance.GetText("LOC_UI_TEAM_SELECTION");
                _timedMissionItemName.text = Localization.Instance.GetCampaignName(_storyBattle[0].CaseFile);
                _timedMissionTime.text = Localization.Instance.GetCampaignMissionName(_storyBattle[0].CaseFile, _storyBattle[0].MissionId);
                _timedMissionDescription.text = Localization.Instance.GetText("LOC_UI_MISSION_WAVES{amount}", _storyBattle.Count);
                _timedMissionTargetName.text = Localization.Instance.GetCharacterName(_storyBattle[0].TargetID);
                _timedMissionTargetLevel.text = _currentCase.GetTargetLevel(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager).ToString();
                Characters character = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList").Find(a => a.Id == _storyBattle[0].TargetID);
                _targetRoster.InitAsEnemy(character.Id, character.ClassId);
                // The boss rarity drives how many rarity icons are shown, using the same count
                // rule as timed missions.
                int bossRarity = _currentCase.GetCurrentBossRarity(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);
                for (int i = 0; i < _timedMissionTargetRarity.Length; i++)
                {
                    _timedMissionTargetRarity[i].SetActive(i < bossRarity);
                }
                _normalReward.gameObject.SetActive(true);

                var itemRewards = _currentCase.GetRewardItems();

                SetReward(_normalReward, itemRewards[0]);

                //setup character slots
                int amount = 3;
                for (int i = 0; i < _characterSlots.Length; i++)
                {
                    _characterSlots[i].SetActive(i < amount);
                }
            }
        }

        public void SetReward(RewardItem rewardItem, Pegasus.Model.RewardItem item)
        {
            rewardItem.Init(item);
        }

        /// <summary>
        /// Sets the start button label and whether it can be clicked for the active mode. The story
        /// branch excludes solo clue because _storyBattle may also be set while a solo clue mission
        /// is active.
        /// </summary>
        private void UpdateStartButton()
        {
            if (_timedMissionProgress != null)
            {
                if (_selectedCharacters.Count > 0)
                {
                    // A timed mission with a required character stays locked, showing a count such
                    // as 2/3, until that character is in the team. Without a required character,
                    // any non-empty team enables the button.
                    if (_timedMissionProgress.MissionData.CharacterRequired &&
                        _selectedCharacters.FindIndex(s => s.Character.Id == _timedMissionProgress.MissionData.CharacterBonus) < 0)
                    {
                        _buttonStartText.text = _selectedCharacters.Count + "/" + _timedMissionProgress.MissionData.CharacterAmount;
                        _buttonStart.interactable = false;
                    }
                    else
                    {
                        _buttonStartText.text = Localization.Instance.GetText("LOC_UI_MISSION_TIMED_START");
                        _buttonStart.interactable = true;
                    }
                }
                else
                {
                    _buttonStartText.text = _selectedCharacters.Count + "/" + _timedMissionProgress.MissionData.CharacterAmount;
                    _buttonStart.interactable = false;
                }
            }
            else if (_underfireMission != null)
            {
                int amount = _underfireMission.SupportMissions[_underfireSupportMissionIndex].TeamSize;
                // Underfire needs at least the full team size. With TeamSize 3 and two picks, the
                // button reads 2/3 and stays disabled.
                if (_selectedCharacters.Count >= amount)
                {
                    _buttonStartText.text = Localization.Instance.GetText("LOC_UI_MISSION_TIMED_START");
                    _buttonStart.interactable = true;
                }
                else
                {
                    _buttonStartText.text = _selectedCharacters.Count + "/" + amount;
                    _buttonStart.interactable = false;
                }
            }
            else if (_dailyDungeonMission != null)
            {
                // Daily, story and solo modes need one or more team members and enough currency
                // for the mission cost at the pipeline's current time.
                bool canAfford = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.CanAfford(
                    _dailyDungeonMission.Data.CostType, _dailyDungeonMission.Data.Cost,
                    SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time);

                _buttonStartText.text = Localization.Instance.GetText("LOC_UI_MISSION_START");
                _buttonStart.interactable = _selectedCharacters.Count > 0 && canAfford;
            }
            else if (_storyBattle != null && _soloClueMission == null)
            {
                bool canAfford = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.CanAfford(
                    _storyBattle[0].CostType,_currentCase.GetCost(_storyBattle[0], _currentCase.Difficulty)
                    ,SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time);

                _buttonStartText.text = Localization.Instance.GetText("LOC_UI_MISSION_START");
                _buttonStart.interactable = _selectedCharacters.Count > 0 && canAfford;
            }
            else if (_soloClueMission != null)
            {
                bool canAfford = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.CanAfford(
                    _soloClueMission.CostType, _soloClueMission.Cost
                    ,SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time);

                _buttonStartText.text = Localization.Instance.GetText("LOC_UI_MISSION_START");
                _buttonStart.interactable = _selectedCharacters.Count > 0 && canAfford;
            }
        }

        /// <summary>
        /// Only for timed missions, this sums each selected character's power rating scaled by a
        /// percentage bonus. It then maps the total onto the progress bar, with the low bonus
        /// target at half width and the high bonus target at full width.
        /// </summary>
        private void UpdatePowerLevel()
        {
            if (_timedMissionProgress == null)
                return;

            // Each character starts at 100 percent, and each matching condition adds its amount.
            // Example: rating 200 with a 20 percent class bonus gives 200 * 120 * 0.01 = 240.
            FixedPoint powerLevel = 0;
            for (int i = 0; i < _selectedCharacters.Count; i++)
            {
                // Stats are recomputed first so that the stat values compared below are current.
                _selectedCharacters[i].Character.UpdateStats(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);

                FixedPoint bonus = 100;
                if (_selectedCharacters[i].Character.StatsModel.Stats.CharacterType.FinalValue ==
                    _timedMissionProgress.MissionData.BonusClassId)
                {
                    bonus += _timedMissionProgress.MissionData.ClassBonusAmount;
                }

                if (_selectedCharacters[i].Character.StatsModel.Stats.CharacterClass.FinalValue ==
                    _timedMissionProgress.MissionData.BonusAlignmentId)
                {
                    bonus += _timedMissionProgress.MissionData.AlignmentBonusAmount;
                }

                if (HasStatBonus(_timedMissionProgress.MissionData.BonusStatId, _timedMissionProgress.MissionData.BonusStatRequiredAmount, _selectedCharacters[i].Character))
                {
                    bonus += _timedMissionProgress.MissionData.StatBonusAmount;
                }

                // A character matching the mission's bonus character adds AlignmentBonusAmount,
                // the same amount used for the alignment match, and the roster bonus display does
                // the same.
                if (_selectedCharacters[i].Character.Id == _timedMissionProgress.MissionData.CharacterBonus)
                {
                    bonus += _timedMissionProgress.MissionData.AlignmentBonusAmount;
                }

                powerLevel += _selectedCharacters[i].Character.GetPowerRating(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager) * bonus * (FixedPoint)0.01;
            }

            // Example with LowBonusTarget 100 and HighBonusTarget 300: power 50 gives a width of
            // 0.25, power 200 gives 0.5 + 100 / 200 * 0.5 = 0.75, and power 400 is clamped to 1.
            if (powerLevel <= _timedMissionProgress.LowBonusTarget)
            {
                _progressBar.localScale = new Vector3((float)powerLevel / (float)_timedMissionProgress.LowBonusTarget * 0.5f, 1, 1);
            }
            else
            {
                _progressBar.localScale = new Vector3(Mathf.Min(1, 0.5f + ((float)powerLevel - (float)_timedMissionProgress.LowBonusTarget) / ((float)_timedMissionProgress.HighBonusTarget - (float)_timedMissionProgress.LowBonusTarget) * 0.5f), 1, 1);
            }
        }

        /// <summary>
        /// The stat id is one-based and maps to StatName index statId - 1. A missing stat counts as
        /// no bonus, and a value equal to the required amount counts as meeting it.
        /// </summary>
        private bool HasStatBonus(int statId, int amount, CharacterModel character)
        {
            StatValue value = character.StatsModel.Stats[(StatName)(statId-1)];
            if (value != null && value.FinalValue >= amount)
                return true;

            return false;
        }

        /// <summary>
        /// Destroys and re-creates one roster item per owned character. Only items still in the
        /// roster list are cleared; items already in the selected team are not touched here.
        /// </summary>
        private void UpdateRosterVisualisation()
        {
            ClearRoster();
            GridLayoutGroup rosterLayout = _rosterContainer.GetComponent<GridLayoutGroup>();
            // The grid cell size is copied from the prefab so that the layout matches the icon
            // size.
            rosterLayout.cellSize = (_characterIconPrefab.transform as RectTransform).sizeDelta;
            for (int i = 0; i < _characterRoster.Count; i++)
            {
                GameObject go = Instantiate(_characterIconPrefab, _rosterContainer);
                CharacterRosterItem item = go.GetComponent<CharacterRosterItem>();
                bool selectable = true;

                // In timed missions, characters outside the mission's rarity range are created but
                // marked unselectable.
                if (_timedMissionProgress != null)
                {
                    if (_characterRoster[i].Progression.Rarity < _timedMissionProgress.MissionData.RarityMin ||
                        _characterRoster[i].Progression.Rarity > _timedMissionProgress.MissionData.RarityMax)
                    {
                        selectable = false;
                    }
                }

                item.Init(_characterRoster[i], CharacterSelected, null, _characterRoster[i].IsReserved, selectable);
                // The bonus shown on each roster item is the sum of the matching percentage
                // amounts, taken from character content data rather than from the live stats used
                // by UpdatePowerLevel.
                if (_timedMissionProgress != null)
                {
                    int bonus = 0;
                    Characters character = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList").Find(a => a.Id == _characterRoster[i].Id);
                    if (character.TypeId == _timedMissionProgress.MissionData.BonusClassId)
                    {
                        bonus += _timedMissionProgress.MissionData.ClassBonusAmount;
                    }

                    if (character.ClassId == _timedMissionProgress.MissionData.BonusAlignmentId)
                    {
                        bonus += _timedMissionProgress.MissionData.AlignmentBonusAmount;
                    }

                    if (character.Id == _timedMissionProgress.MissionData.CharacterBonus)
                    {
                        bonus += _timedMissionProgress.MissionData.AlignmentBonusAmount;
                    }

                    item.SetBonus(bonus);
                }

                _characterRosterItems.Add(item);
            }

            // The power bar is refreshed because a rebuilt roster can follow a change to the
            // selected team.
            UpdatePowerLevel();
        }

        /// <summary>
        /// Shows the name of the first non-empty skill of the leader, who is the first selected
        /// character. The label is hidden when the team is empty or that character has no skills.
        /// </summary>
        private void UpdateLeaderSkill()
        {
            if (_selectedCharacters.Count == 0)
            {
                _leaderSkillBonus.enabled = false;
            }
            else
            {
                _leaderSkillBonus.enabled = true;
                Characters character = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList").Find(a => a.Id == _selectedCharacters[0].Character.Id);
                string[] skills = character.GetSkills();
                string skillId = null;
                for (int i = 0; i < skills.Length; i++)
                {
                    if (!string.IsNullOrEmpty(skills[i]))
                    {
                        skillId = skills[i];
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(skillId))
                {
                    _leaderSkillBonus.text = Localization.Instance.GetSkillName(skillId);
                }
                else
                {
                    _leaderSkillBonus.enabled = false;
                }
            }
        }

        /// <summary>
        /// Toggles a character between the roster and the team, depending on which list holds the
        /// item. It enforces the size limit, the rarity range and the reserved slot for a required
        /// character, then refreshes the power bar, the leader label and the start button.
        /// </summary>
        private void CharacterSelected(long refId, CharacterRosterItem item)
        {
            int maxSize = _config.CampaignTeamSizeMax;
            int sizeOffset = 0;
            if (_timedMissionProgress != null)
            {
                sizeOffset = 1;
                maxSize = _timedMissionProgress.MissionData.CharacterAmount;
                if (item.Character.Progression.Rarity < _timedMissionProgress.MissionData.RarityMin ||
                    item.Character.Progression.Rarity > _timedMissionProgress.MissionData.RarityMax)
                {
                    return;
                }

                // While a required character is still missing, one slot is held back for that
                // character. Example: with CharacterAmount 4, other characters can fill only 3
                // slots, and picking the required one is still allowed at 3.
                if (_timedMissionProgress.MissionData.CharacterRequired &&
                    _selectedCharacters.FindIndex(s => s.Character.Id == _timedMissionProgress.MissionData.CharacterBonus) < 0 &&
                    _timedMissionProgress.MissionData.CharacterBonus != item.Character.Id)
                {
                    maxSize -= 1;
                }
            }

            // In timed missions a character id already in the team is refused even if a different
            // item carries it. The sizeOffset of 1 also keeps at least one item in the roster.
            if (_characterRosterItems.Contains(item))
            {
                bool characterAlreadySelected = false;
                if (_timedMissionProgress != null)
                {
                    for (int i = 0, l = _selectedCharacters.Count; i < l; i++)
                    {
                        if (_selectedCharacters[i].Character.Id == item.Character.Id)
                        {
                            characterAlreadySelected = true;
                            break;
                        }
                    }
                }

                if (_selectedCharacters.Count < maxSize && _characterRosterItems.Count > sizeOffset && !characterAlreadySelected)
                {
                    SingletonMonoBehaviour<AudioEventManager>.Instance.PlayEvent(_audioEventNameCharacterSelected);
                    _characterRosterItems.Remove(item);
                    _selectedCharacters.Add(item);
                    item.transform.SetParent(_selectedTeamContainer);
                    if (_timedMissionProgress != null)
                    {
                        if (_timedMissionProgress.MissionData.CharacterRequired && item.Character.Id == _timedMissionProgress.MissionData.CharacterBonus)
                        {
                            _requiredLeaderPlaceholder.SetActive(false);
                            // The required character is moved to sibling position 1 in the team
                            // container.
                            item.transform.SetSiblingIndex(1);
                        }
                    }
                }
            }
            else
            {
                SingletonMonoBehaviour<AudioEventManager>.Instance.PlayEvent(_audioEventNameCharacterRemoved);
                // Removing the required character shows its placeholder again, so the empty
                // reserved slot stays visible.
                _selectedCharacters.Remove(item);
                if (_timedMissionProgress != null)
                {
                    if (_timedMissionProgress.MissionData.CharacterRequired && item.Character.Id == _timedMissionProgress.MissionData.CharacterBonus)
                    {
                        _requiredLeaderPlaceholder.SetActive(true);
                    }
                }
                _characterRosterItems.Add(item);
                item.transform.SetParent(_rosterContainer);
                // After returning an item, the roster is re-sorted and the sibling indices are
                // rewritten so that the on-screen order follows the sorted list.
                _characterRosterItems.Sort();
                for (int i = 0; i < _characterRosterItems.Count; i++)
                {
                    _characterRosterItems[i].transform.SetSiblingIndex(i);
                }
            }

            Debug.Log("Character selected! Id:" + refId);
            UpdatePowerLevel();
            UpdateLeaderSkill();
            UpdateStartButton();
        }

        /// <summary>
        /// Checks the team again instead of relying on the button state, then starts the active
        /// mode. The mode order is the same as in UpdateVisualization, with timed first and story
        /// last.
        /// </summary>
        public void StartMission()
        {
            // The minimum team size differs by mode. For underfire, the full TeamSize is needed;
            // every other mode needs one member, as the start button does.
            int maxSize = 1;
            if (_timedMissionProgress != null)
            {
                maxSize = 1;
            }

            if (_underfireMission != null)
            {
                maxSize = _underfireMission.SupportMissions[_underfireSupportMissionIndex].TeamSize;
            }

            if (_selectedCharacters.Count < maxSize)
            {
                return;
            }

            // Any reserved character cancels the start without feedback. In timed mode, so does
            // any character outside the rarity range.
            List<long> selectedTeam = new List<long>();
            for (int i = 0; i < _selectedCharacters.Count; i++)
            {
                if (_selectedCharacters[i].Character.IsReserved)
                {
                    return;
                }

                if (_timedMissionProgress != null)
                {
                    if (_selectedCharacters[i].Character.Progression.Rarity < _timedMissionProgress.MissionData.RarityMin ||
                        _selectedCharacters[i].Character.Progression.Rarity > _timedMissionProgress.MissionData.RarityMax)
                    {
                        return;
                    }
                }

                selectedTeam.Add(_selectedCharacters[i].Character.RefId);
            }

            // Only story and daily costs are checked here; the solo clue cost is checked only by
            // the start button state.
            if (_storyBattle != null && _soloClueMission == null)
            {
                bool canAfford = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.CanAfford(
                    _storyBattle[0].CostType, _currentCase.GetCost(_storyBattle[0], _currentCase.Difficulty)
                    , SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time);
                
                if(!canAfford)
                    return;
            }
            
            if (_dailyDungeonMission != null && SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.CanAfford(_dailyDungeonMission.Data.CostType, _dailyDungeonMission.Data.Cost,
                SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time) == false)
            {
                return;
            }

            if (_timedMissionProgress != null)
            {
                // Timed and underfire starts clear the saved team. Daily, solo and story starts
                // save it, so the next non-timed selection can restore it.
                ClearSavedTeam();
                SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new BeginTimedMissionCommand(
                    SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player,
                    _timedMissionProgress.RefId,
                    selectedTeam,
                    _timedMissionModel,
                    _characterInventory,
                    SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier));
                // The timed mission command runs synchronously, and the map item is refreshed
                // before the popup closes.
                _timedMissionItem.UpdateVisuals();
                Close();
            }
            else if (_underfireMission != null)
            {
                ClearSavedTeam();
                StartCoroutine(SendTeamToUnderfireMission(selectedTeam));
            }
            else if (_dailyDungeonMission != null)
            {
                SaveTeam();
                StartCoroutine(LoadDailySceneAndStartCombat(selectedTeam));
            }
            else if (_soloClueMission != null)
            {
                SaveTeam();
                StartCoroutine(LoadSoloSceneAndStartCombat(selectedTeam));
            }
            else if (_storyBattle != null)
            {
                SaveTeam();
                StartCoroutine(LoadCampaingSceneAndStartCombat(selectedTeam));
            }
        }
        /// <summary>
        /// Sends the join command, then polls every half second until the player's public id
        /// appears among the mission participants. The button text is rewritten with a few trailing
        /// dots each pass, and the popup closes only after the join is seen.
        /// </summary>
        IEnumerator SendTeamToUnderfireMission(List<long> selectedTeam)
        {
            Debug.Log("ModelId: " + _underfireMission.ModelId);
            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new JoinUnderfireMissionCommand(
                SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player,
                _characterInventory,
                _socialMissions,
                _underfireMission.ModelId,
                selectedTeam,
                _underfireSupportMissionIndex + 1));
            int counter = 0;
            while (_underfireMission.Participants.FindIndex(item => item.PlayerId == SingletonMonoBehaviour<GameManager>.Instance.Pipeline.PublicId) < 0)
            {
                _buttonStartText.text = "Sending team ";
                for (int i = 1; i < counter++ % 3; i++)
                {
                    _buttonStartText.text += ".";
                }
                yield return new WaitForSeconds(.5f);
            }
            Close();
        }

        /// <summary>
        /// Closes the map-related popups and HUD and shows the loading screen. It then waits until
        /// the dungeon's own scene and the combat logic scene are loaded, and only then issues the
        /// begin command and closes.
        /// </summary>
        IEnumerator LoadDailySceneAndStartCombat(List<long> selectedTeam)
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Close<DailyDungeonListPopup>();
            SingletonMonoBehaviour<PopupManager>.Instance.Close<MapInfoPopup>();
            SingletonMonoBehaviour<PopupManager>.Instance.Close<MapPopup>();
            SingletonMonoBehaviour<PopupManager>.Instance.Close<StreetHUD>();
            SingletonMonoBehaviour<GameManager>.Instance.SetLoadingState(Localization.Instance.GetText("LOC_LOADING_BATTLE"));
            SingletonMonoBehaviour<PopupManager>.Instance.Open<LoadingScreen>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive);

            CombatVisualization.resume = false;
            yield return LoadCombatScene(_dailyDungeonMission.Data.SceneName);

            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new BeginDailyMissionCommand(
                    SingletonMonoBehaviour<GameManager>.Instance.PegasusModel,
                    selectedTeam, 
                    _dailyDungeonModel, 
                    _dailyDungeonMission.RefId, 
                    _characterInventory,
                    SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier,
                    _dailyDungeonMission.Data.SceneName));
            Close();
        }
        
        IEnumerator LoadSoloSceneAndStartCombat(List<long> selectedTeam)
        {
            // Seeding from the mission's stored seed makes the same solo clue mission pick the
            // same battle scene each time.
            Random random = new Random(_soloClueMission.RandomSeed);
            SingletonMonoBehaviour<PopupManager>.Instance.Close<StreetHUD>();
            SingletonMonoBehaviour<GameManager>.Instance.SetLoadingState(Localization.Instance.GetText("LOC_LOADING_BATTLE"));
            SingletonMonoBehaviour<PopupManager>.Instance.Open<LoadingScreen>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive);
            string scene = _battleScenes[random.Next(_battleScenes.Length)];
            CombatVisualization.resume = false;
            yield return LoadCombatScene(scene);
            
            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new BeginCombatCommand(
                    SingletonMonoBehaviour<GameManager>.Instance.PegasusModel,
                    selectedTeam,
                    _soloClueMission, 
                    _characterInventory,
                    _soloClueModel,
                    SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier,
                    scene, null, 0, 0));
            Close();
        }
        
        IEnumerator LoadCampaingSceneAndStartCombat(List<long> selectedTeam)
        {
            // Campaign battles seed from the pipeline time, so the scene choice varies between
            // starts.
            Random random = new Random((int)SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time);
            SingletonMonoBehaviour<PopupManager>.Instance.Close<StreetHUD>();
            SingletonMonoBehaviour<GameManager>.Instance.SetLoadingState(Localization.Instance.GetText("LOC_LOADING_BATTLE"));
            SingletonMonoBehaviour<PopupManager>.Instance.Open<LoadingScreen>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive);
            string scene = _battleScenes[random.Next(_battleScenes.Length)];
            CombatVisualization.resume = false;
            yield return LoadCombatScene(scene);

            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new BeginCampaignMissionCommand(
                    SingletonMonoBehaviour<GameManager>.Instance.PegasusModel,
                    selectedTeam, 
                    _caseContainerModel, 
                    _characterInventory,
                    SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier,
                    scene));
            Close();
        }

        /// <summary>
        /// Loading the battle scene in single mode replaces the current scene. The combat logic
        /// scene is then added on top, and callers run their begin commands only after both loads
        /// finish.
        /// </summary>
        IEnumerator LoadCombatScene(string scene)
        {
            Debug.Log("Loading Battle Scene:" + scene);
            yield return SceneManager.LoadSceneAsync(scene);
            
            Debug.Log("Loading combat logic scene");
            yield return SceneManager.LoadSceneAsync("Combat_Logic", LoadSceneMode.Additive);

            Debug.Log("Combat Scene loading complete");
        }

        /// <summary>
        /// Restores up to four saved team members by RefId, where 0 means an empty slot. It goes
        /// through CharacterSelected, so the usual limits apply, and ids missing from the roster
        /// are skipped.
        /// </summary>
        private void SelectOldTeam()
        {
            int[] ids = new int[4];
            ids[0] = PlayerPrefs.GetInt(NGPlayerPrefs.S_TeamMember1, 0);
            ids[1] = PlayerPrefs.GetInt(NGPlayerPrefs.S_TeamMember2, 0);
            ids[2] = PlayerPrefs.GetInt(NGPlayerPrefs.S_TeamMember3, 0);
            ids[3] = PlayerPrefs.GetInt(NGPlayerPrefs.S_TeamMember4, 0);

            for (int i = 0; i < ids.Length; i++)
            {
                if (ids[i] != 0)
                {
                    for (int j = 0; j < _characterRosterItems.Count; j++)
                    {
                        if (_characterRosterItems[j].Character.RefId == ids[i])
                        {
                            CharacterSelected(ids[i], _characterRosterItems[j]);
                            break;
                        }
                    }
                }
            }
        }

        private void ClearSavedTeam()
        {
            PlayerPrefs.SetInt(NGPlayerPrefs.S_TeamMember1, 0);
            PlayerPrefs.SetInt(NGPlayerPrefs.S_TeamMember2, 0);
            PlayerPrefs.SetInt(NGPlayerPrefs.S_TeamMember3, 0);
            PlayerPrefs.SetInt(NGPlayerPrefs.S_TeamMember4, 0);
        }

        /// <summary>
        /// Saves the first four team members' RefIds, narrowed to int, and writes 0 in unused
        /// slots. The first member is also stored as the player's leader character.
        /// </summary>
        private void SaveTeam()
        {
            int[] ids = new int[4];
            for (int i = 0; i < ids.Length; i++)
            {
                if (i < _selectedCharacters.Count)
                {
                    ids[i] = (int)_selectedCharacters[i].Character.RefId;
                }
                else
                {
                    ids[i] = 0;
                }
            }

            PlayerPrefs.SetInt(NGPlayerPrefs.S_TeamMember1, ids[0]);
            PlayerPrefs.SetInt(NGPlayerPrefs.S_TeamMember2, ids[1]);
            PlayerPrefs.SetInt(NGPlayerPrefs.S_TeamMember3, ids[2]);
            PlayerPrefs.SetInt(NGPlayerPrefs.S_TeamMember4, ids[3]);

            if (_selectedCharacters.Count > 0 && _selectedCharacters[0].Character != null)
            {
                SingletonMonoBehaviour<GameManager>.Instance.PlayerInfoController.UpdatePlayerInfo(
                    info => info.LeaderCharacterId = _selectedCharacters[0].Character.Id, true);
            }
        }

        /// <summary>
        /// Destroys the spawned roster item objects in reverse and empties the list; the selected
        /// team is handled separately by ClearSelectedTeam.
        /// </summary>
        private void ClearRoster()
        {
            for (int i = _characterRosterItems.Count - 1; i >= 0; i--)
            {
                Destroy(_characterRosterItems[i].gameObject);
            }
            _characterRosterItems.Clear();
        }

        private void ClearSelectedTeam()
        {
            for (int i = _selectedCharacters.Count - 1; i >= 0; i--)
            {
                Destroy(_selectedCharacters[i].gameObject);
            }
            _selectedCharacters.Clear();
        }

        /// <summary>
        /// A timed mission's map item is refreshed before the mode state is cleared, because Clear
        /// nulls _timedMissionProgress.
        /// </summary>
        public override void OnClose()
        {
            if (_timedMissionProgress != null && _timedMissionItem != null)
            {
                _timedMissionItem.UpdateVisuals();
            }

            Clear();

            base.OnClose();
        }

        private void OnDestroyed()
        {
            Clear();
        }

        /// <summary>
        /// Destroys all spawned items and nulls every mission mode field, so a reused popup does
        /// not keep the previous mode. Solo clue enemies, their container and the wave views are
        /// re-enabled to their default visible state.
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

            for (int i = 0; i < _soloClueEnemies.Count; i++)
            {
                _soloClueEnemies[i].gameObject.SetActive(true);
            }

            _soloClueEnemyContainer.SetActive(true);
            for (int i = 0; i < _soloClueWaves.Length; i++)
            {
                _soloClueWaves[i].SetActive(true);
            }
        }

        /// <summary>
        /// Closes through the popup manager, which calls OnClose and so runs Clear.
        /// </summary>
        public void Close()
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Close<TeamSelectionPopup2>();
        }
    }
}
