/*
 * Shows the end-of-battle result: victory rewards or a defeat tip, then each team member's model
 * with an XP bar animating from its pre-battle fill to its new fill. Init stores the battle data
 * that the coroutines read after OnOpen. OnOpen subscribes to the inventory and case models, and a
 * coroutine waits for all of them before wiring the buttons, noting the current case's intel and
 * starting UpdateVisuals and UpdateCharacterLabels. Bar fills are level fractions plus whole
 * levels gained, and bars that pass a level fire LevelUpEvent to play an effect. A click ends
 * combat, consumes a victory reward, plays the claim animation and then leaves for the street or
 * the retirement scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Effect;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Core;
using Pegasus.FirstTimeUserExperience;
using Pegasus.Model;
using Pegasus.Model.Character;
using Pegasus.Model.Combat;
using Pegasus.Model.FirstTimeUserExperience;
using Pegasus.Model.Missions;
using Pegasus.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
    public class MissionEndPopup : PopupBase
    {
        [SerializeField] private GameObject _victoryRoot;
        [SerializeField] private GameObject _defeatRoot;

        [SerializeField] private Button _victoryButton;
        [SerializeField] private Button _defeatButton;

        [SerializeField] private GameObject _rewardContainer;

        [SerializeField] private GameObject _rewardPrefab;

        /// <summary>
        /// _xpBars, _characterLabelRoot, _characterLabelName, _characterLabelXp and _characterRoot
        /// are indexed by the same slot. The label loop runs over _xpBars.Count, so each list needs
        /// at least that many entries.
        /// </summary>
        [SerializeField] private List<ValueBar> _xpBars;

        [SerializeField] private List<GameObject> _characterLabelRoot;
        [SerializeField] private List<TextMeshProUGUI> _characterLabelName;
        [SerializeField] private List<TextMeshProUGUI> _characterLabelXp;

        [SerializeField] private TextMeshProUGUI _onDefeatTip;

        /// <summary>
        /// Seconds waited after the labels are set before the bars start moving. _xpBarTime is the
        /// duration passed to each bar's animation.
        /// </summary>
        [SerializeField] private float _xpBarDelay = 1.0f;
        [SerializeField] private float _xpBarTime = 2.0f;

        [SerializeField] private string _levelUpEffect = "CombatFX_LevelUp";

        [SerializeField] private List<GameObject> _characterRoot;

        [SerializeField] private DefeatTipAnalyzer _defeatTipAnalyzer;

        /// <summary>
        /// Reward item views created on victory. Clear destroys them on close so a later opening
        /// does not stack them.
        /// </summary>
        private List<RewardItem> _rewards = new List<RewardItem>();

        private CharacterInventoryModel _characterInventory;
        private XpItemInventoryModel _xpInventory;
        private MemoryInventoryModel _memoryInventory;
        private EvolutionMaterialContainerModel _evolutionMaterialContainerModel;
        private CaseContainerModel _caseContainerModel;

        private PegasusModel _primary;

        private RewardEntry _reward;
        private bool _victory;

        /// <summary>
        /// The level and XP lists are read by team slot alongside _playerTeam, so they are expected
        /// to line up with it.
        /// </summary>
        private List<CharacterModel> _playerTeam = new List<CharacterModel>();
        private List<int> _playerCharacterLevelBeforeBattle;
        private List<int> _playerCharacterXpBeforeBattle;
        private List<CombatModel.TurnAction> _turnActions;
        private List<CombatModel.Unit> _units;

        /// <summary>
        /// Per-slot bar targets. The fractional part is progress through a level, and each whole
        /// unit above zero is a level gained.
        /// </summary>
        private List<float> _characterXpStartAmount = new List<float>();
        private List<float> _characterXpEndAmount = new List<float>();

        /// <summary>
        /// Character instances kept across openings by slot, so a slot that still shows the same
        /// character is reused instead of reloaded.
        /// </summary>
        private List<GameObject> _characters = new List<GameObject>();

        /// <summary>
        /// Maps each bar to its character's animation for LevelUpEvent. It is cleared and refilled
        /// on each label update.
        /// </summary>
        private Dictionary<ValueBar, CharacterAnimation> _valueBarTargets = new Dictionary<ValueBar, CharacterAnimation>();

        /// <summary>
        /// Case intel noted before the reward is consumed, so the intel popup can show progress
        /// from the old value.
        /// </summary>
        private int _intelBeforeClaimReward;

        private int _maxSimultaneousEnemies;

        private CaseProgressionModel _currentCase;

        public void Init(bool victory, RewardEntry reward, List<CharacterModel> playerTeam,
                                                          List<int> playerCharacterLevelBeforeBattle, List<int> playerCharacterXpBeforeBattle,
                                                          int maxSimultaneousEnemies,
                                                          List<CombatModel.TurnAction> turnActions, List<CombatModel.Unit> units)
        {
            _reward = reward;
            _victory = victory;

            _victoryRoot.SetActive(false);
            _defeatRoot.SetActive(false);

            // Drops handlers from an earlier opening. WaitForModels adds ButtonClicked again only
            // once the models are ready, so clicks do nothing before then.
            _victoryButton.onClick.RemoveAllListeners();
            _defeatButton.onClick.RemoveAllListeners();

            _playerTeam = playerTeam;
            _playerCharacterLevelBeforeBattle = playerCharacterLevelBeforeBattle;
            _playerCharacterXpBeforeBattle = playerCharacterXpBeforeBattle;

            _maxSimultaneousEnemies = maxSimultaneousEnemies;

            _turnActions = turnActions;
            _units = units;
        }

        public override void OnOpen()
        {
            base.OnOpen();

            // Rewinds the claim tween group so StartClaimAnimationCoRoutine can play it from the
            // start again.
            DOTween.Rewind("EndMissionPopupClaimed");

            _primary = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel;
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<CharacterInventoryModel>(_primary.CharacterInventoryDynamic, model => _characterInventory = model);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<XpItemInventoryModel>(_primary.XpItemInventoryDynamic, model => _xpInventory = model);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<MemoryInventoryModel>(_primary.MemoryInventoryDynamic, model => _memoryInventory = model);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<EvolutionMaterialContainerModel>(_primary.EvolutionMaterialsDynamic, model => _evolutionMaterialContainerModel = model);
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading<CaseContainerModel>(_primary.CaseContainerDynamic, model => _caseContainerModel = model);

            StartCoroutine(WaitForModels());
        }

        private IEnumerator WaitForModels()
        {
            yield return new WaitUntil(() => SingletonMonoBehaviour<GameManager>.Instance.CheckModelsAreNotNull(_primary, _memoryInventory, _characterInventory, _xpInventory, _evolutionMaterialContainerModel, _caseContainerModel));

            _defeatButton.onClick.AddListener(ButtonClicked);
            _victoryButton.onClick.AddListener(ButtonClicked);

            _currentCase = _caseContainerModel.GetCurrentCase(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);
            // Taken before any reward is consumed; StartClaimAnimationCoRoutine passes it to the
            // case progression display.
            _intelBeforeClaimReward = _currentCase.Intel;

            StartCoroutine(UpdateVisuals());
        }

        private IEnumerator UpdateVisuals()
        {
            _victoryRoot.SetActive(_victory);
            _defeatRoot.SetActive(!_victory);

            if (_victory)
            {
                if (_reward != null)
                {
                    // One reward view is created under the container for each item in the victory
                    // reward.
                    for (int i = 0; i < _reward.RewardItems.Count; i++)
                    {
                        GameObject prefab = Instantiate(_rewardPrefab, _rewardContainer.transform);

                        RewardItem item = prefab.GetComponent<RewardItem>();
                        item.Init(_reward.RewardItems[i]);
                        _rewards.Add(item);
                    }
                }
            }
            else
            {
                // On defeat the tip is worked out from the team, the inventories, the enemy count
                // and the recorded turn actions and units.
                _onDefeatTip.text = _defeatTipAnalyzer.GetOnDefeatTip(_playerTeam, _characterInventory, _xpInventory, _memoryInventory, _maxSimultaneousEnemies, _turnActions, _units);
            }

            // Yielding the nested enumerator runs the label coroutine to completion inside this
            // one.
            yield return UpdateCharacterLabels();
        }

        private IEnumerator UpdateCharacterLabels()
        {
            // Listeners from an earlier run are removed so a bar fires LevelUpEvent only for the
            // current team.
            foreach (ValueBar bar in _xpBars)
            {
                bar.OnBarRefill.RemoveAllListeners();
            }

            _valueBarTargets.Clear();

            _characterXpStartAmount.Clear();
            _characterXpEndAmount.Clear();

            // Pending model loads. Each load callback decrements it, and the coroutine waits for
            // zero before animating the bars.
            int charactersLoading = 0;

            // Bar slots beyond the team size are hidden; the start and end lists get an entry for
            // every team slot.
            for (int i = 0; i < _xpBars.Count; i++)
            {
                if (i < _playerTeam.Count)
                {
                    _characterLabelRoot[i].SetActive(true);
                    _characterRoot[i].SetActive(true);

                    if (_playerTeam[i].Progression.IsAtMaxLevel(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager))
                    {
                        // Max-level characters show a full bar and a MAX label; their start and
                        // end amounts keep the bar full.
                        _xpBars[i].SetupValueAnimationTime(0, 1, 1.5f);
                        _characterLabelXp[i].text = Localization.Instance.GetText("LOC_STATS_EXP_MAX");
                        _characterXpStartAmount.Add(1);
                        _characterXpEndAmount.Add(1);
                    }
                    else
                    {
                        // Fills are XP over the requirement of the level. For example, 50 of 200
                        // before at level 3 and 30 of 250 now at level 4 give a start of 0.25 and
                        // an end of 1.12, which is 0.12 plus one level gained.
                        int characterXpBefore = _playerCharacterXpBeforeBattle[i];
                        int characterLevelBefore = _playerCharacterLevelBeforeBattle[i];
                        int characterXp = _playerTeam[i].Progression.CurrentLevelXP;
                        int characterLevel = _playerTeam[i].Progression.Level;
                        int characterRarity = _playerTeam[i].Progression.Rarity;
                        int characterXpRequired = _playerTeam[i].Progression.XpRequiredForLevel(characterLevel, characterRarity, SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);

                        float characterXpRatio = characterXp / (float)characterXpRequired;
                        float characterXpBeforeRatio = characterXpBefore / (float)_playerTeam[i].Progression.XpRequiredForLevel(characterLevelBefore, characterRarity, SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);

                        _characterXpStartAmount.Add(characterXpBeforeRatio);

                        // Clamped so a level lower than before counts as no levels gained.
                        int levelDiff = Mathf.Max(characterLevel - characterLevelBefore, 0);
                        _characterXpEndAmount.Add(characterXpRatio + levelDiff);

                        // Within one level, XP gained is the plain difference. Across levels it is
                        // what remained of the old level, plus the full requirement of each level
                        // passed through, plus the XP in the new level. With the numbers above,
                        // 200 - 50 + 30 = 180, shown as +180.
                        int xpDiff = levelDiff <= 0 ? characterXp - characterXpBefore : _playerTeam[i].Progression.XpRequiredForLevel(characterLevelBefore, _playerTeam[i].Progression.Rarity, SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager) - characterXpBefore;
                        if (levelDiff >= 1)
                        {
                            for (int j = 1; j < levelDiff; j++)
                            {
                                if (j < levelDiff)
                                {
                                    xpDiff += _playerTeam[i].Progression.XpRequiredForLevel(characterLevelBefore + j, characterRarity, SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);
                                }
                            }

                            xpDiff += characterXp;
                        }
                        _characterLabelXp[i].text = "+" + xpDiff;

                        // The bar starts at the pre-battle fill. Only bars that pass a level get
                        // the refill listener that plays the level-up effect.
                        _xpBars[i].SetupValue(characterXpBeforeRatio);
                        if (levelDiff >= 1)
                        {
                            _xpBars[i].OnBarRefill.AddListener(LevelUpEvent);
                        }
                    }
                    _characterLabelName[i].text = Localization.Instance.GetCharacterName(CharacterHelpers.GetCharacterVisualId(_playerTeam[i].Id));

                    // A slot whose instance name matches the expected prefab name is kept and
                    // skipped. That skips the load and adds no bar target entry for that slot in
                    // this run.
                    if (_characters.Count > i)
                    {
                        if (_characters[i].name == string.Format("Character_{0}_Prefab", _playerTeam[i].Id))
                        {
                            continue;
                        }

                        // A different character in the slot is destroyed before its replacement is
                        // loaded.
                        Destroy(_characters[i]);
                    }

                    charactersLoading++;

                    // The load is asynchronous. The callback parents the new instance under
                    // _characterRoot[i] with zero local offset and rotation, plays its victory
                    // pose, stores it in _characters and _valueBarTargets, and decrements the
                    // pending count.
                    SingletonMonoBehaviour<CharacterLoader>.Instance.LoadCharacter(CharacterHelpers.GetCharacterVisualId(_playerTeam[i].Id), (characterPrefab) =>
                    {
                        GameObject character = Instantiate(characterPrefab);

                        character.transform.SetParent(_characterRoot[i].transform, true);
                        character.transform.localPosition = Vector3.zero;
                        character.transform.localRotation = Quaternion.identity;

                        CharacterAnimation characterAnimation = character.GetComponent<CharacterAnimation>();
                        if (characterAnimation != null)
                        {
                            characterAnimation.Victory();
                        }

                        if (_characters.Count <= i)
                        {
                            _characters.Add(character);
                        }
                        else
                        {
                            _characters[i] = character;
                        }

                        _valueBarTargets.Add(_xpBars[i], characterAnimation);

                        _characterLabelRoot[i].SetActive(true);
                        _characterRoot[i].SetActive(true);
                        charactersLoading -= 1;
                    });
                }
                else
                {
                    _characterLabelRoot[i].SetActive(false);
                    _characterRoot[i].SetActive(false);
                }
            }

            // The delay runs first, then the loop waits for pending loads. The bars start only
            // after the delay and once the pending count reaches zero.
            yield return new WaitForSeconds(_xpBarDelay);

            while (charactersLoading > 0)
            {
                yield return null;
            }

            // Only team slots are animated; hidden slots beyond the team size are left as they
            // are.
            for (int i = 0; i < _playerTeam.Count; i++)
            {
                // Indexes the start and end lists by team slot.
                _xpBars[i].SetupValueAnimationTime(_characterXpStartAmount[i], _characterXpEndAmount[i], _xpBarTime);
            }
        }

        /// <summary>
        /// Fired by a bar's refill event. Bars with no mapped character, or whose character has no
        /// CharacterAnimation, play no effect.
        /// </summary>
        public void LevelUpEvent(ValueBar bar)
        {
            if (_valueBarTargets.ContainsKey(bar))
            {
                CharacterAnimation characterAnimation = _valueBarTargets[bar];
                if (characterAnimation != null)
                {
                    AssetHolder<EffectManager>.Instance.PlayEffect(_levelUpEffect, characterAnimation.gameObject.transform, false);
                }
            }
        }

        /// <summary>
        /// Destroys the reward views made in UpdateVisuals and empties the list for the next
        /// opening.
        /// </summary>
        private void Clear()
        {
            for (int i = 0; i < _rewards.Count; i++)
            {
                Destroy(_rewards[i].gameObject);
            }
            _rewards.Clear();
        }

        public override void OnClose()
        {
            // Hides every slot so the next opening shows only the slots UpdateCharacterLabels
            // turns back on. The character instances stay in _characters for reuse.
            foreach (var characterLabelObject in _characterLabelRoot)
            {
                characterLabelObject.SetActive(false);
            }

            foreach (var characterObject in _characterRoot)
            {
                characterObject.SetActive(false);
            }
            
            base.OnClose();
            Clear();
        }

        private void ButtonClicked()
        {
            // During first-time battles, the current one is marked complete and the remaining
            // count is set to total minus completed. For example, 3 battles with 1 completed
            // leaves 2.
            if (SingletonMonoBehaviour<FTUEManager>.Instance.ShouldPlayFTUE && SingletonMonoBehaviour<FTUEManager>.Instance.HasRemainingFTUEBattles())
            {
                SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new MarkFTUEBattleCompleteCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Combat.FTUEBattlesModel.Ref, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Combat.FTUEBattle[0].Id));
                SingletonMonoBehaviour<FTUEManager>.Instance.SetRemainingFTUEBattles(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Combat.FTUEBattlesModel.Ref.FTUEBattles.Count - SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Combat.FTUEBattlesModel.Ref.GetCompletedFTUEBattlesCount());
            }

            // Combat ends before any reward is consumed.
            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new EndCombatCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel));

            // Only a victory with a reward goes through ConsumeReward, with StartClaimAnimation as
            // its callback; any other case starts the animation at once.
            if (_reward != null && _victory)
            {
                SingletonMonoBehaviour<GameManager>.Instance.ConsumeReward(_reward.Id, StartClaimAnimation);
            }
            else
            {
                StartClaimAnimation();
            }

            SingletonMonoBehaviour<GameManager>.Instance.UpdateTeamPowerToLeaderboard();
        }

        /// <summary>
        /// True when any reward item is intel; with no reward there is none.
        /// </summary>
        private bool HasIntelReward()
        {
            if (_reward == null)
            {
                return false;
            }

            for (int i = 0; i < _reward.RewardItems.Count; i++)
            {
                if (_reward.RewardItems[i].RewardType == ItemType.Intel)
                {
                    return true;
                }
            }
            return false;
        }

        private void StartClaimAnimation()
        {
            StartCoroutine(StartClaimAnimationCoRoutine());
        }

        private IEnumerator StartClaimAnimationCoRoutine()
        {
            DOTween.Play("EndMissionPopupClaimed");

            if (_primary.CurrentBattleType.Equals(PegasusModel.CombatMissionType.Debug))
            {
                Close();
                yield return null;
            }

            // With intel, the HUD popup shows case progress from the intel noted before the claim.
            // After 1.5 seconds it hides the button, and after another 1.5 seconds it closes.
            // Without intel, a half-second pause comes before closing.
            if (HasIntelReward())
            {
                SingletonMonoBehaviour<PopupManager>.Instance.Open<HUDReusedComponentsPopup>(PopupManager.OpenFlags.Additive, (popup) => popup.ShowCaseProgressionButtonForIntelGathering(_caseContainerModel, _currentCase, _intelBeforeClaimReward));
                yield return new WaitForSeconds(1.5f);
                SingletonMonoBehaviour<PopupManager>.Instance.Get<HUDReusedComponentsPopup>((popup) => popup.HideCaseProgressionButton());
                yield return new WaitForSeconds(1.5f);
                SingletonMonoBehaviour<PopupManager>.Instance.Close<HUDReusedComponentsPopup>();
            }
            else
            {
                yield return new WaitForSeconds(0.5f);
            }

            Close();
        }

        private void Close()
        {
            // The popup closes first. A closed case with no retirement choice then checks its
            // previous mission's story battles; anything else returns to the street.
            SingletonMonoBehaviour<PopupManager>.Instance.Close<MissionEndPopup>();

            if (_currentCase != null && _currentCase.CaseClosed && !_currentCase.RetirementSelected)
            {
                List<StoryBattles> storyBattles = _currentCase.GetPreviousMission(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);
                StoryBattles lastStoryBattle = null;
                // Finds the battle with the highest wave id. The first entry seeds the search, so
                // ties keep the earliest.
                for (int i = 0; i < storyBattles.Count; i++)
                {
                    if (lastStoryBattle == null || storyBattles[i].WaveId > lastStoryBattle.WaveId)
                    {
                        lastStoryBattle = storyBattles[i];
                    }
                }

                // Each post moment id of that battle is checked. Id 4 starts loading the
                // retirement scene asynchronously; other ids do nothing.
                foreach (int moment in lastStoryBattle.GetMomentIDPost())
                {
                    switch (moment)
                    {
                        case 4:
                            SceneManager.LoadSceneAsync("RetirementScene");
                            break;
                    }
                }
            }
            else
            {
                SingletonMonoBehaviour<GameManager>.Instance.ReturnToStreet();
            }
        }
    }
}
