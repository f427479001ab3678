/*
 * Drives the in-combat heads-up display: the skill buttons, the wave counter, the autoplay and
 * pause buttons, and the attack and character info panels. The combat flow calls
 * EnableAttackSelection when a turn needs input, UpdateAttackSelection as the attacker, target or
 * skill changes, and DisableAttackSelection to hide the buttons. The skill buttons report back
 * through OnSelectSkill and OnConfirmSkill, which Awake wires up. Those handlers keep
 * SelectedAttack, PreviousAttack and IsWaitingSelection current for callers to read. Turn-action
 * callbacks update the wave text and advance the FTUE turn counter. Which widgets show depends on
 * FTUE completion, a player-level unlock and a GameManager override for "Combat"/"UI".
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Brivatec.Sdk.Math;
using Pegasus.Combat;
using Pegasus.FirstTimeUserExperience;
using Pegasus.Model;
using Pegasus.Model.Combat;
using Pegasus.Utils;
using TMPro;

namespace Pegasus.UX.Popup
{
    public class CombatHUD : PopupBase
    {
        [SerializeField] TextMeshProUGUI _waveInfo;
        [SerializeField] private float _waveInfoShowTime;
        [SerializeField] private GameObject _alignmentCircle;
        [SerializeField] private TextMeshProUGUI _autoplayButtonText;

        [SerializeField] private Image _autoplayButtonBorder;
        [SerializeField] private Color _autoplayHighlightColor;

        [SerializeField] private GameObject _autoplayLockedContainer;
        [SerializeField] private TextMeshProUGUI _autoplayUnlockedAt;

        public Transform ButtonsContainer;

        [SerializeField] private CombatHUDAttackInfo _attackInfo;
        [SerializeField] private CombatUISkillButtons _buttons;
        [SerializeField] private CombatUICharacterInfoPopup _characterInfo;
        [SerializeField] private GameObject _rewindDimmer;

        [SerializeField] private GameObject _combatPauseMenuButton;
        [SerializeField] private GameObject _combatAutoplayButton;

        public GameObject ChatTickerPosition;

        /// <summary>
        /// Local mirror of the autoplay state, flipped by OnAutoplayClicked; OnOpen resets it to
        /// false and restores the default colours without calling
        /// CombatVisualization.ToggleAutoplay.
        /// </summary>
        private bool isAutoplayOn = false;
        /// <summary>
        /// Captured from the serialized border image in Awake, so it must run before any autoplay
        /// toggle can restore it.
        /// </summary>
        Color autoplayButtonframeDefaultColor; 
        
        public bool AttackSelectionActive { get; private set; }
        public ISkill SelectedAttack { get; private set; }
        public ISkill PreviousAttack { get; private set; }
        /// <summary>
        /// Set true by EnableAttackSelection and by a changed selection; only OnConfirmSkill clears
        /// it, and only outside the tooltip tutorial step.
        /// </summary>
        public bool IsWaitingSelection { get; private set; }
        
        /// <summary>
        /// ToggleWidgets resets this to false, so limited mode only affects the ToggleWidgets call
        /// that OnOpen makes right after setting it.
        /// </summary>
        private bool _showLimitedWidgets = false;


        public override void OnOpen()
        {
            base.OnOpen();
            // With the override active, limited mode is set, so the ToggleWidgets call below
            // receives false and hides the pause and autoplay buttons.
            if (SingletonMonoBehaviour<GameManager>.Instance.ShouldOverrideRegularRules("Combat", "UI"))
            {
                ToggleLimitedWidgets(true);
            }
            
            _autoplayButtonText.color = Color.white;
            _autoplayButtonBorder.color = autoplayButtonframeDefaultColor;
            isAutoplayOn = false;
            _rewindDimmer.SetActive(false);
            ToggleWidgets(!_showLimitedWidgets);
        }
        
        public void ToggleWidgets(bool val)
        {
            // Until the FTUE is complete, both buttons stay hidden whatever val is.
            _combatPauseMenuButton.SetActive(SingletonMonoBehaviour<FTUEManager>.Instance.IsFTUEComplete() ? val : false);
            _combatAutoplayButton.SetActive(SingletonMonoBehaviour<FTUEManager>.Instance.IsFTUEComplete() ? val : false);
            
            int unlockLevel = PlayerLevelFeatures.GetLevelForLevelupFeature(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager, LevelupFeature.BattleSpeed);
            // An unlock level of 0 skips this block, so the locked overlay and its level text keep
            // whatever state they had before.
            if (unlockLevel != 0) {
                _autoplayLockedContainer.SetActive(!PlayerLevelFeatures.HasUnlockedFeature(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager, LevelupFeature.BattleSpeed, SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player.Level));
                _autoplayUnlockedAt.text = unlockLevel.ToString();
            }

            _showLimitedWidgets = false;

            // The override branch deactivates the whole HUD object; reactivating it later runs
            // OnEnable again, which hides the character info and wave text.
            if (!SingletonMonoBehaviour<GameManager>.Instance.ShouldOverrideRegularRules("Combat", "UI"))
            {
                gameObject.SetActive(true);
                _showLimitedWidgets = false;
                SingletonMonoBehaviour<FTUEManager>.Instance.ToggleFTUESpecificWidgets(this);
            }
            else
            {
                this.gameObject.SetActive(false);
            }
        }
       
        public void ToggleLimitedWidgets(bool val = false)
        {
            _showLimitedWidgets = val;
        }
        
        public void HideRewindDimmer()
        {
            _rewindDimmer.SetActive(false);
        }

        /// <summary>
        /// Only a different skill changes state, so selecting the current skill again does not
        /// overwrite PreviousAttack with the same skill.
        /// </summary>
        private void OnSelectSkill(int index, ISkill attack)
        {
            if (SelectedAttack != attack)
            {
                PreviousAttack = SelectedAttack;
                SelectedAttack = attack;
                IsWaitingSelection = true;
            }
        }

        private void OnConfirmSkill(int index, ISkill attack)
        {
            // During a tooltip tutorial step the confirmation is ignored and IsWaitingSelection
            // stays true.
            if (SingletonMonoBehaviour<FTUEManager>.Instance.IsTooltipTutorialStep())
                return;
                
            IsWaitingSelection = false;
            PreviousAttack = SelectedAttack;
            SelectedAttack = attack;
        }           

        /// <summary>
        /// Starts a selection round; the per-turn updates then go through UpdateAttackSelection.
        /// </summary>
        public void EnableAttackSelection(CombatVisualization.Actor attacker ,CombatVisualization.Actor target, ISkill currentAttack, CombatUISkillButton.SkillAvailabilityChecker isAvailable, FixedPoint extraEnergy)
        {
			// these are assigned in both EnableAttackSelection and UpdateAttackSelection,
			// but assigned to null here such that UpdateAttackSelection will update the skills when it is first called.
            _visibleAttacker = null; 
			_visibleTarget = null;
			_visibleSkill = null;

			IsWaitingSelection = true;
            AttackSelectionActive = true;
            // The chained assignment sets both SelectedAttack and PreviousAttack to currentAttack,
            // so a fresh round starts with no distinct previous skill.
            _buttons.ShowAvailableSkills(attacker, target, SelectedAttack = PreviousAttack = currentAttack, isAvailable, extraEnergy);
        }

        
		private CombatVisualization.Actor _visibleAttacker;
		private CombatVisualization.Actor _visibleTarget;
		private ISkill _visibleSkill;
        public void UpdateAttackSelection(CombatVisualization.Actor attacker ,CombatVisualization.Actor target, ISkill currentAttack, CombatUISkillButton.SkillAvailabilityChecker isAvailable, FixedPoint extraEnergy)
        {
			// Returns early when no selection round is active or when the attacker, target and
			// skill match what was last shown. This keeps repeated calls from rebuilding the
			// buttons or re-running the FTUE check.
			if (!AttackSelectionActive || 
                 (
                    _visibleAttacker == attacker &&
                    _visibleTarget == target &&
                    _visibleSkill == currentAttack 
                 ))
			{
                return;   
            }

            _visibleAttacker = attacker;
			_visibleTarget = target;
			_visibleSkill = currentAttack;

            // The old selection becomes PreviousAttack before SelectedAttack takes currentAttack
            // in the chained assignment below.
            PreviousAttack = SelectedAttack;
			_buttons.UpdateAvailableSkills(attacker, target, SelectedAttack = currentAttack, isAvailable, extraEnergy);
            CheckAndDisplayFTUE();
        }

        /// <summary>
        /// Forwards to GameManager only while the FTUE is playing and not at its battle-end step.
        /// If the step waits for the next combat turn, it forwards only once that turn has
        /// advanced.
        /// </summary>
        public void CheckAndDisplayFTUE()
        {
            if (!SingletonMonoBehaviour<FTUEManager>.Instance.ShouldPlayFTUE)
                return;
            
            if (SingletonMonoBehaviour<FTUEManager>.Instance.IsBattleEndStep())
                return;
                
            if (!SingletonMonoBehaviour<FTUEManager>.Instance.ShouldWaitTillNextCombatTurnForFTUEStep())
                SingletonMonoBehaviour<GameManager>.Instance.CheckAndDisplayFTUE();
            else if (SingletonMonoBehaviour<FTUEManager>.Instance.HasAdvancedCombatTurn())
                SingletonMonoBehaviour<GameManager>.Instance.CheckAndDisplayFTUE();
        }

        public void DisableAttackSelection()
        {
            // The flag guard keeps HideAvailableSkills from being called again when selection is
            // already off.
            if (AttackSelectionActive)
            {
                _buttons.HideAvailableSkills();
                AttackSelectionActive = false;
            }
        }

        public void OnPerformTurnActionStart(CombatModel.TurnAction action)
        {
            switch (action.Type) {
            case CombatModel.ActionType.CombatReady:
                int waveCount = action.WaveCount;
                // For example, WaveIndex 0 with WaveCount 3 passes 1 and 3 to the localized text;
                // a single-wave combat hides the counter instead.
                if (waveCount > 1) {
                    _waveInfo.text = Localization.Instance.GetText("LOC_UI_CURRENT_WAVE{current}{amount}", action.WaveIndex + 1, waveCount);
                    _waveInfo.enabled = true;
                } else {
                    _waveInfo.enabled = false;
                }
                break;
            }
        }

        public void OnPerformTurnActionEnd(CombatModel.TurnAction action)
        {
            // Each TurnEnd action adds one to the FTUE manager's turn counter, which the FTUE
            // manager keeps.
            if (action.Type == CombatModel.ActionType.TurnEnd)
                SingletonMonoBehaviour<FTUEManager>.Instance.CurrentCombatTurn++;
        }

        public void OnAutoplayClicked()
        {
            // Toggles the local flag, then recolours the text and border and tells
            // CombatVisualization to match.
            isAutoplayOn = !isAutoplayOn; //toggle

            if (isAutoplayOn)
            {
                _autoplayButtonText.color = _autoplayHighlightColor;
                _autoplayButtonBorder.color = _autoplayHighlightColor;
                CombatVisualization.Instance.ToggleAutoplay(true);
            }
            else
            {
                _autoplayButtonText.color = Color.white;
                _autoplayButtonBorder.color = autoplayButtonframeDefaultColor;
                CombatVisualization.Instance.ToggleAutoplay(false);
            }

        }
        
        public void OnPauseClicked()
        {
            // The settings popup opens additively on top of the HUD and pauses time itself in its
            // OnOpen.
            SingletonMonoBehaviour<PopupManager>.Instance.Open<CombatSettingsPopup>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive);
        }

        public void ShowAttackInfo(string skillName, bool isFriendly = true)
        {
            _attackInfo.ShowAttackInfo(skillName, isFriendly);
        }

        public void ShowCharacterInfo(CombatVisualization.Actor actor)
        {
            _characterInfo.Show(actor);
        }

        protected override void Awake()
        {
            base.Awake();
            
            // The listeners are added once per instance here rather than on each open, so
            // reopening does not register duplicates.
            _buttons.OnSelectSkill.AddListener(OnSelectSkill);
            _buttons.OnConfirmSkill.AddListener(OnConfirmSkill);
            autoplayButtonframeDefaultColor = _autoplayButtonBorder.color;
        }

        private void OnEnable()
        {
            // Runs on every activation, so the wave text stays hidden until the next CombatReady
            // action sets it again.
            _characterInfo.Hide();
            _waveInfo.enabled = false;
        }
    }
}
