/*
 * A panel with text and image that fades in and out by animating a CanvasGroup's alpha along a
 * curve. Init sets the starting visibility. FadeIn and FadeOut start the coroutine on this
 * component, and FadeAlpha is public so callers can also yield on it themselves.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX.FTUE
{
    public class FTUEMultiStepPanel : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI _text;
        [SerializeField] Image _image;
        [SerializeField] CanvasGroup _canvasGroup;

        [SerializeField] float _fadeTime = 0.5f;
        [SerializeField] AnimationCurve _curve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        public TextMeshProUGUI Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public Image Image
        {
            get { return _image; }
        }

        public void Init(bool startHidden = true)
        {
            _canvasGroup.alpha = startHidden ? 0 : 1;
        }

        public void FadeIn()
        {
            StartCoroutine(FadeAlpha(1));
        }

        public void FadeOut()
        {
            StartCoroutine(FadeAlpha(0));
        }

        public IEnumerator FadeAlpha(float targetValue)
        {
            float currentTime = 0f;
            float startValue = _canvasGroup.alpha;
            // Ends early when the alpha already equals the target. Otherwise it runs for _fadeTime
            // seconds, starting from whatever alpha is current.
            while (_canvasGroup.alpha != targetValue && currentTime < _fadeTime)
            {
                _canvasGroup.alpha = Mathf.Clamp01(Mathf.Lerp(startValue, targetValue, _curve.Evaluate(currentTime / _fadeTime)));

                yield return null;
                // Unscaled time keeps the fade going while Time.timeScale is 0.
                currentTime += Time.unscaledDeltaTime;
            }
            // Snaps to the exact target, since the last curve sample is taken before _fadeTime is
            // reached.
            _canvasGroup.alpha = Mathf.Clamp01(targetValue);
        }
    }
}
