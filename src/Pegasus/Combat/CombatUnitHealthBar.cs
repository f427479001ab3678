/*
 * Animates a 0-to-1 fill bar toward new values. When both extra bars are assigned, the negative
 * bar marks the part lost and the positive bar the part gained, for real changes and for previews.
 * The Value setter records start and target and starts a timer, which FixedUpdate runs down to
 * ease the visible fill. PreviewValue draws a static comparison, but only while no change is
 * animating.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.Combat
{
    public class CombatUnitHealthBar : MonoBehaviour
    {
        [SerializeField]
        private float _changeDuration = 0.8f;

        [SerializeField]
        private AnimationCurve _changeAnimation = AnimationCurve.Linear(0, 0, 1, 1);

        [SerializeField]
        private Image _valueBar;

        [Tooltip("Fill both fields below if you are going to use the value change preview function!")]
        [SerializeField]
        private Image _negativeBar;

        [SerializeField]
        private Image _positiveBar;

        // Value target
        private float _targetValue = float.NaN;

        // Animation timer
        private float _changeTimer;
        private float _changeStart;

        // Preview of change in amount in bar
        private float _previewValue;

        private bool _isChangeNegative = false;

        /// <summary>
        /// Returns the target, not the fill shown mid-animation; it is NaN until the first set.
        /// </summary>
        public float Value
        {
            get
            {
                return _targetValue;
            }
            set
            {
                var actualValue = Mathf.Clamp01(value);

                // Approximately with NaN is false, so the first set always counts as a change.
                bool isChanged = !Mathf.Approximately(_targetValue, actualValue);
                if (isChanged)
                {
                    if (_changeDuration > 0.0f)
                    {
                        // On the first set there is no previous value, so the change starts at the
                        // new value.
                        _changeStart = float.IsNaN(_targetValue) ? actualValue : _targetValue;
                        _changeTimer = _changeDuration;

                        // Without both extra bars only the target is stored, and FixedUpdate then
                        // moves the value bar itself from _changeStart.
                        if (_positiveBar == null || _negativeBar == null)
                        {
                            _targetValue = actualValue;
                            return;
                        }

                        // For a drop from 0.8 to 0.5, the value bar jumps to 0.5 and the negative
                        // bar starts at 0.8, then shrinks to 0.5. For a rise from 0.5 to 0.8, the
                        // positive bar shows 0.8 at once while the value bar grows from 0.5.
                        if (_changeStart > actualValue)
                        {
                            SetBarFillAmounts(actualValue, 0.0f, _changeStart);
                            _isChangeNegative = true;
                        }
                        else
                        {
                            SetBarFillAmounts(_changeStart, actualValue, 0.0f);
                            _isChangeNegative = false;
                        }
                        _targetValue = actualValue;
                    }
                    else
                    {
                        // A zero or negative duration applies the value at once and clears both
                        // extra bars.
                        _targetValue = actualValue;
                        SetBarFillAmounts(_targetValue, 0, 0);
                    }
                }
            }
        }

        public float PreviewValue
        {
            get
            {
                return _previewValue;
            }

            set
            {
                _previewValue = Mathf.Clamp01(value);

                // Ignored while a change animates or when either extra bar is missing, though the
                // clamped value is still stored.
                if (_negativeBar == null || _positiveBar == null || _changeTimer > 0.0f)
                {
                    return;
                }

                // With target 0.6 and preview 0.4, the value bar shows 0.4 and the negative bar
                // 0.6, marking what would be lost.
                if (_targetValue > _previewValue)
                {
                    SetBarFillAmounts(_previewValue, 0, _targetValue);
                }
                else if (_targetValue < _previewValue)
                {
                    SetBarFillAmounts(_targetValue, _previewValue, 0);
                }
                else
                {
                    SetBarFillAmounts(_targetValue, 0, 0);
                }
            }
        }

        /// <summary>
        /// The extra bars are written only when both exist.
        /// </summary>
        public void SetBarFillAmounts(float valueBar, float positiveBar, float negativeBar)
        {
            _valueBar.fillAmount = valueBar;
            if (_positiveBar != null && _negativeBar != null)
            {
                _positiveBar.fillAmount = positiveBar;
                _negativeBar.fillAmount = negativeBar;
            }
        }

        /// <summary>
        /// Ends any running animation by showing the target at once.
        /// </summary>
        public void SkipValueAnimation()
        {
            _valueBar.fillAmount = _targetValue;
            if (_positiveBar != null)
            {
                _positiveBar.fillAmount = 0;
            }
            _changeTimer = 0;
        }

        private void Start()
        {
        }

        private void FixedUpdate()
        {
            if (_changeTimer > 0.0f)
            {
                // The eased fraction runs from 0 to 1 over _changeDuration in unscaled fixed time.
                // With 0.8 s, after 0.2 s the timer is 0.6 and the curve is sampled at 0.25.
                _changeTimer = Mathf.Max(0.0f, _changeTimer - Time.fixedUnscaledDeltaTime);
                var easedAlpha = _changeAnimation.Evaluate(1.0f - (_changeTimer / _changeDuration));
                // A falling change with both bars shrinks the negative bar; otherwise the value
                // bar moves.
                if (_negativeBar == null || _positiveBar == null || !_isChangeNegative)
                {
                    _valueBar.fillAmount = Mathf.Lerp(_changeStart, _targetValue, easedAlpha);
                }
                else
                {
                    _negativeBar.fillAmount = Mathf.Lerp(_changeStart, _targetValue, easedAlpha);
                }
            }
        }
    }
}
