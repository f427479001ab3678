using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Pegasus.UX
{
    /// <summary>
    /// A fill bar for a value counted in whole bars: 0.3 shows 30 %, 1 a full bar, and 1.5 a bar
    /// refilled once and half full again. Animating past a whole number raises OnBarRefill, as
    /// when an XP bar passes a level.
    /// </summary>
    public class ValueBar : MonoBehaviour
    {
        [Serializable]
        public class BarRefillEvent : UnityEvent<ValueBar>
        {
        }

        [SerializeField] private Image _fillImage;

        public BarRefillEvent OnBarRefill = new BarRefillEvent();

        private float _value;
        private float _animationStart;
        private float _animationEnd;
        private float _animationTime;
        private float _animationTimer;
        private bool _animating;

        public float Value
        {
            get { return _value; }
        }

        /// <summary>
        /// Shows the value at once and stops any animation.
        /// </summary>
        public void SetupValue(float value)
        {
            _animating = false;
            SetValue(value);
        }

        /// <summary>
        /// Animates from start to end over time seconds, raising OnBarRefill each time a whole
        /// number is passed.
        /// </summary>
        public void SetupValueAnimationTime(float start, float end, float time)
        {
            _animationStart = start;
            _animationEnd = end;
            _animationTime = time;
            _animationTimer = 0f;
            _animating = true;
            SetValue(start);
        }

        private void Update()
        {
            if (!_animating)
            {
                return;
            }

            _animationTimer += Time.deltaTime;
            float t = _animationTime > 0f ? Mathf.Clamp01(_animationTimer / _animationTime) : 1f;
            float previous = _value;
            SetValue(Mathf.Lerp(_animationStart, _animationEnd, t));

            for (int i = Mathf.FloorToInt(previous) + 1; i <= Mathf.FloorToInt(_value); i++)
            {
                OnBarRefill.Invoke(this);
            }

            if (t >= 1f)
            {
                _animating = false;
            }
        }

        private void SetValue(float value)
        {
            _value = value;
            float fill = value - Mathf.FloorToInt(value);
            if (fill == 0f && value > 0f)
            {
                fill = 1f;
            }

            _fillImage.fillAmount = fill;
        }
    }
}
