/*
 * Button that tells taps from holds. Pointer down records which button was pressed and the
 * unscaled time. While the button is held, Update fills and tints an optional progress image along
 * an easing curve, and fires OnLongPress once the hold reaches the set duration. A click reaches
 * the base handler only if the release came sooner than that, so a long press never also counts as
 * a click. Unscaled time keeps the timing independent of Time.timeScale.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Pegasus.UX;

namespace Pegasus.Core
{
    [AddComponentMenu("QuareTor/UI/LongPressButton", 30)]
    public class LongPressButton : ButtonAnalytics
    {
        [SerializeField] private Image _longPressProgress;

        /// <summary>
        /// In seconds. A hold at least this long fires OnLongPress and suppresses the click.
        /// </summary>
        [SerializeField] private float _longPressDuration = 0.4f;

        /// <summary>
        /// Alpha 0 at the start, so the progress image fades in as it fills.
        /// </summary>
        [SerializeField] private Color _longPressStartColor = new Color( 1.0f, 1.0f, 1.0f, 0.0f);

        [SerializeField] private Color _longPressEndColor = new Color( 1.0f, 1.0f, 1.0f, 1.0f);


        [SerializeField] private AnimationCurve _longPressEasing = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);

        /// <summary>
        /// Invoked at most once per press, from Update, while the pointer is still held.
        /// </summary>
        public Button.ButtonClickedEvent OnLongPress = new Button.ButtonClickedEvent();


        private bool _buttonDown;
        /// <summary>
        /// Set when OnLongPress fires, so a continued hold does not fire it again.
        /// </summary>
        private bool _longPressDone;

        private float _buttonDownTime;

        /// <summary>
        /// Only events from the button that started the press end it or count as its click.
        /// </summary>
        private UnityEngine.EventSystems.PointerEventData.InputButton _currentButton;

        public override void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == _currentButton)
            {
                // Example: with a 0.4-second duration, a release after 0.3 s passes the click on,
                // and a release after 0.5 s drops it.
                float buttonPressDuration = Mathf.Abs(Time.unscaledTime - _buttonDownTime);

                if (buttonPressDuration < _longPressDuration)
                {
                    base.OnPointerClick(eventData);
                }
            }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            _currentButton = eventData.button;
            
            _buttonDownTime = Time.unscaledTime;
            _buttonDown = true;
            // Each new press clears the done flag, so a later press can fire OnLongPress again.
            _longPressDone = false;

            if(_longPressProgress != null)
            {
                _longPressProgress.gameObject.SetActive(true);
                _longPressProgress.fillAmount = 0.0f;
                _longPressProgress.color = _longPressStartColor;
            }

            base.OnPointerDown(eventData);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            // Hides the progress image on release; the base handler is called either way.
            if(_buttonDown && eventData.button == _currentButton)
            {
                _buttonDown = false;
                if(_longPressProgress != null)
                {
                    _longPressProgress.gameObject.SetActive(false);
                }
            }

            base.OnPointerUp(eventData);
        }

        private void Update()
        {
            if(_buttonDown && !_longPressDone)
            {
                float buttonPressDuration = Mathf.Abs(Time.unscaledTime - _buttonDownTime);

                if(_longPressProgress != null)
                {
                    // Example: 0.2 s into a 0.4-second hold, the input is 0.5, which the default
                    // EaseInOut curve maps to 0.5; the color is then halfway between the start and
                    // end colors.
                    float progress = _longPressEasing.Evaluate(Mathf.Clamp01(buttonPressDuration / _longPressDuration));

                    _longPressProgress.fillAmount = progress;
                    _longPressProgress.color = Color.Lerp(_longPressStartColor, _longPressEndColor, progress);
                }
                
                // Fires on reaching the duration, before the release, so the user gets feedback
                // without letting go.
                if(buttonPressDuration >= _longPressDuration)
                {
                    _longPressDone = true;

                    OnLongPress.Invoke();
                }
            }
        }
    }
}
