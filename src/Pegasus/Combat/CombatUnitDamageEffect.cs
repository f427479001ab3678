/*
 * Shows the floating damage numbers for a hit. Play places and enables the effect, passes the
 * damage parts to the Animator as parameters and writes signed texts for them. OnDisable puts the
 * animated container back at the position recorded in Awake, so a reused instance starts from the
 * same place.
 */
using Brivatec.Sdk.Math;
using Pegasus.Core;
using Pegasus.Model.Character;
using Pegasus.UX;
using TMPro;
using UnityEngine;

namespace Pegasus.Combat
{
    [RequireComponent(typeof(Animator))]
    public class CombatUnitDamageEffect : CombatEffect<CombatUnitDamageEffect>
    {
        private static readonly int anmPositionIndex = Animator.StringToHash("PositionIndex");
        private static readonly int anmSequence = Animator.StringToHash("Sequence");
        private static readonly int anmPhysical = Animator.StringToHash("Physical");
        private static readonly int anmMental = Animator.StringToHash("Mental");
        private static readonly int anmDirect = Animator.StringToHash("Direct");
        private static readonly int anmIsCriticalAttack = Animator.StringToHash("IsCriticalAttack");
        private static readonly int anmIsCriticalDefence = Animator.StringToHash("IsCriticalDefence");

        [SerializeField]
        private TMP_Text _physicalText;

        [SerializeField]
        private TMP_Text _mentalText;

        [SerializeField]
        private TMP_Text _healOverTimeText;

        [SerializeField]
        private TMP_Text _damageOverTimeText;

        [SerializeField]
        private string _formatString = "{0:0}";

        [SerializeField]
        private RectTransform _containerPos, _effectTransform;

        private Vector2 _containerOriginalPos;

        private const string c_minusSign = "-";
        private const string c_plusSign = "+";

        private Animator _animator;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
            _containerOriginalPos = _containerPos.anchoredPosition;
        }

        /// <summary>
        /// Undoes any container movement left by the animation when the effect is disabled.
        /// </summary>
        private void OnDisable()
        {
            _containerPos.anchoredPosition = _containerOriginalPos;
        }

        public void Play(Vector3 position, int positionIndex, Damage damage)
        {
            transform.position = position;
            gameObject.SetActive(true);

            _animator.SetInteger(anmPositionIndex, positionIndex);
            // Each value reaches the Animator through an int cast, so the state machine gets
            // integer parameters rather than the fixed-point values.
            _animator.SetInteger(anmSequence, (int)damage.Sequence);
            _animator.SetInteger(anmPhysical, (int)damage.Physical);
            _animator.SetInteger(anmMental, (int)damage.Mental);
            _animator.SetInteger(anmDirect, (int)damage.Direct);
            _animator.SetBool(anmIsCriticalAttack, damage.IsCriticalAttack);
            _animator.SetBool(anmIsCriticalDefence, damage.IsCriticalDefence);

            // A positive value is damage and gets a minus sign; zero or a negative value gets a
            // plus. The absolute value follows, formatted with _formatString: 12 shows as -12, -5
            // as +5 and 0 as +0.
            _physicalText.text = (damage.Physical > FixedPoint.zero ? c_minusSign : c_plusSign) + FPString(_formatString, FixedPoint.Abs(damage.Physical));
            _mentalText.text = (damage.Mental > FixedPoint.zero ? c_minusSign : c_plusSign) + FPString(_formatString, FixedPoint.Abs(damage.Mental));

            // Only one of the two over-time texts is written per call; the other keeps whatever
            // text it had before.
            if (damage.Direct > FixedPoint.zero)
            {
                _damageOverTimeText.text = c_minusSign + FPString(_formatString, FixedPoint.Abs(damage.Direct));
            }
            else
            {
                _healOverTimeText.text = c_plusSign + FPString(_formatString, FixedPoint.Abs(damage.Direct));
            }
        }
    }
}
