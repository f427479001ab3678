/*
 * Fades a text according to how far its parent sits from the horizontal center of the screen. It
 * is fully driven by the curve at the center and by the curve's value at 0 at the edges and
 * beyond.
 */
using TMPro;
using UnityEngine;

namespace Pegasus.UX
{
    public class FadeOnScreenBorders : MonoBehaviour
    {
        public TextMeshProUGUI Target;
        public AnimationCurve FadeCurve;

        private int _screenWidth;
        private Transform _transform;

        void Start()
        {
            // Holds the center x and the half-width used for normalizing, read once at start.
            _screenWidth = Screen.width / 2;
            _transform = transform.parent;
        }

        void Update()
        {
            var pos = MainCamera.Instance.Camera.WorldToScreenPoint(_transform.position);
            var x = pos.x;
            var offset = Mathf.Abs(x - _screenWidth);
            // Example: on a 1920-wide screen the center is 960, so x = 480 gives an offset of 480
            // and a curve input of 0.5.
            var normalizedOffset = 1 - Mathf.Clamp01(offset / _screenWidth);
            Target.alpha = FadeCurve.Evaluate(normalizedOffset);
        }
    }
}
