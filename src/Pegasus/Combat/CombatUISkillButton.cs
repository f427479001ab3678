/*
 * Drives one skill button in the combat UI. SetCurrentSkill looks up the skill's icon, localized
 * name, description and energy cost and then calls UpdateCurrentSkill. UpdateCurrentSkill asks a
 * caller-supplied checker whether the skill is usable and pushes selected, enabled and highlighted
 * flags to the Animator. The state setters only reach the Animator while the object is active in
 * the hierarchy, so OnEnable re-sends all three cached flags. Awake must run first because it
 * caches the Animator those setters use.
 */
using Brivatec.Sdk.Math;
using Pegasus.Model.Character;
using Pegasus.Model.Combat;
using Pegasus.UX;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Pegasus.Combat
{
    [RequireComponent(typeof(Animator))]
    [RequireComponent(typeof(RectTransform))]
    public class CombatUISkillButton
        : MonoBehaviour
    {
        /// <summary>
        /// Whatever this returns for the user, the target and the current skill becomes
        /// IsAvailable.
        /// </summary>
        public delegate bool SkillAvailabilityChecker(CombatVisualization.Actor user, CombatVisualization.Actor target, ISkill skill);

        /// <summary>
        /// UnityEvent needs a concrete subclass to serialize, so it can be wired in the inspector
        /// with a slot index and a skill.
        /// </summary>
        [System.Serializable]
        public class AttackSelectionEvent
            : UnityEvent<int, ISkill>
        {
        }

        [SerializeField]
        private Image _skillImage;
        [SerializeField]
        private Image _backgroundImage;
        [SerializeField]
        private TMP_Text _activeNameText;
        [SerializeField]
        private TMP_Text _energyCostText;
        [SerializeField]
        private SkillEnergyHelper _energy;

        /// <summary>
        /// Used by FPString, where "{0:0}" prints the value as a whole number.
        /// </summary>
        [SerializeField]
        private string _formatString = "{0:0}";

        public AttackSelectionEvent OnAttackSelected;

        private RectTransform _rectTransform;
        private int _currentIndex;
        private ISkill _currentSkill;
        private string _skillName;
        private string _skillDescription;
        private bool _stateSelected;
        private bool _stateHighlighted;
        /// <summary>
        /// Starts true, so a fresh button shows as enabled until UpdateCurrentSkill runs.
        /// </summary>
        private bool _stateEnabled = true;

        private Animator _animator;
        /// <summary>
        /// Hashed once per instance so the Animator calls don't look up strings each time.
        /// </summary>
        private readonly int anmStateSelected = Animator.StringToHash("StateSelected");
        private readonly int anmStateEnabled = Animator.StringToHash("StateEnabled");
        private readonly int anmStateHighlighted = Animator.StringToHash("StateHighlighted");
        private Damage _displayedDamage;

        public RectTransform RectTransform { get { return _rectTransform; } }
        public int CurrentIndex { get { return _currentIndex; } }
        public ISkill CurrentSkill { get { return _currentSkill; } }

        public bool IsAvailable { get; private set; }

        protected bool StateSelected
        {
            get { return _stateSelected; }

            set
            {
                // Skips repeated sets, so the Animator is only touched when the value actually
                // changes.
                if (_stateSelected == value)
                    return;

                _stateSelected = value;

                // While the object is inactive only the field changes, and OnEnable pushes it to
                // the Animator later.
                if (gameObject.activeInHierarchy)
                    _animator.SetBool(anmStateSelected, value);
            }
        }
        protected bool StateEnabled
        {
            get { return _stateEnabled; }

            set
            {
                if (_stateEnabled == value)
                    return;

                _stateEnabled = value;

                if (gameObject.activeInHierarchy)
                    _animator.SetBool(anmStateEnabled, value);
            }
        }
        protected bool StateHighlighted
        {
            get { return _stateHighlighted; }

            set
            {
                if (_stateHighlighted == value)
                    return;

                _stateHighlighted = value;

                if (gameObject.activeInHierarchy)
                    _animator.SetBool(anmStateHighlighted, value);
            }
        }

        /// <summary>
        /// Treats the raw value as 16.16 fixed point: a Value of 196608 becomes 3.0, which prints
        /// as "3" with the default format.
        /// </summary>
        protected string FPString(FixedPoint f)
        {
            return string.Format(_formatString, (f.Value / 65536.0));
        }

        protected void Awake()
        {
            // A button counts as unavailable until UpdateCurrentSkill has run the checker.
            IsAvailable = false;
            _animator = GetComponent<Animator>();
            _rectTransform = GetComponent<RectTransform>();
        }

        /// <summary>
        /// Re-sends all three flags because the setters skipped the Animator while the object was
        /// inactive.
        /// </summary>
        protected void OnEnable()
        {
            _animator.SetBool(anmStateEnabled, _stateEnabled);
            _animator.SetBool(anmStateSelected, _stateSelected);
            _animator.SetBool(anmStateHighlighted, _stateHighlighted);
        }

        public void SetCurrentSkill(int index, CombatVisualization.Actor attacker, CombatVisualization.Actor target,
            ISkill attack, bool isSelected, bool isHighlighted, SkillAvailabilityChecker isAvailable, FixedPoint extraEnergy)
        {
            // A null attacker returns at once and leaves the index, the skill and all the
            // displayed text unchanged.
            if (attacker == null)
                return;

            _currentIndex = index;
            _currentSkill = attack;

            // The numeric skill id is turned into a string and then matched against the skills
            // list content to find the icon id.
            string skillId = CharacterStats.SkillIdToString(attack.Id,
                GameManager.Instance.Pipeline.ContentManager);

            Pegasus.Model.Skills tempSkill = GameManager.Instance.Pipeline.ContentManager
                .GetContent<Pegasus.Model.SkillsList>("BinaryGed/SkillsList").Find(a => a.Id == skillId);

            CombatSkillIconHolder.AsyncSetSkillIcon(_skillImage, _backgroundImage, tempSkill.SkillIconID);

            _skillName = Localization.Instance.GetSkillName(skillId);
            _skillDescription = Localization.Instance.GetSkillDescription(skillId, GameManager.Instance.Pipeline.ContentManager);

            _activeNameText.text = _skillName;

            // The cost is truncated to an int, and the energy helper gets that cost together with
            // the attacker's current final energy.
            int energyCost = (int)attack.EnergyCost;
            _energy.Init(energyCost, (int)attacker.Stats.Energy.FinalValue);
            _energyCostText.text = energyCost.ToString();

            // Update some state (consistent with Skill view logic)
            UpdateCurrentSkill(attacker, target, isSelected, isHighlighted, isAvailable);
        }

        public void UpdateCurrentSkill(CombatVisualization.Actor attacker, CombatVisualization.Actor target,
            bool isSelected, bool isHighlighted, SkillAvailabilityChecker isAvailable)
        {
            // Availability is worked out first because selection depends on it: an unavailable
            // skill never shows as selected, even when isSelected is true. Highlighting does not
            // depend on availability.
            IsAvailable = isAvailable(attacker, target, _currentSkill);

            StateSelected = IsAvailable && isSelected;
            StateEnabled = IsAvailable;
            StateHighlighted = isHighlighted;
        }

        /// <summary>
        /// Changes only the highlight; availability and selection keep the values from the last
        /// update.
        /// </summary>
        public void RefreshCurrentSkill(bool isHighlighted)
        {
            StateHighlighted = isHighlighted;
        }

        /// <summary>
        /// Hands over the name and description cached by the last SetCurrentSkill.
        /// </summary>
        public void PopulateSkillButtonPopup(CombatUISkillPopup popup)
        {
            popup.SetSkillDetails(_skillName, _skillDescription);
        }
    }
}
