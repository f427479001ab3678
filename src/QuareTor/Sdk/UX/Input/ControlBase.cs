using System.Collections.Generic;
using UnityEngine;

namespace QuareTor.Sdk.UX.Input
{
    /// <summary>
    /// Base of controls driven by touches or the mouse: ControlUpdate runs every frame and reads
    /// the pressed pointers with GetPresses.
    /// </summary>
    public class ControlBase : MonoBehaviour
    {
        private readonly List<PointerData> _presses = new List<PointerData>();
        private Vector2? _lastMousePosition;

        public virtual void ControlUpdate()
        {
        }

        /// <summary>
        /// The touches on the screen; without touches, the mouse while its left button is held.
        /// </summary>
        public List<PointerData> GetPresses()
        {
            _presses.Clear();

            for (int i = 0; i < UnityEngine.Input.touchCount; i++)
            {
                var touch = UnityEngine.Input.GetTouch(i);
                _presses.Add(new PointerData { Pos = touch.position, Delta = touch.deltaPosition });
            }

            if (_presses.Count == 0 && UnityEngine.Input.GetMouseButton(0))
            {
                Vector2 position = UnityEngine.Input.mousePosition;
                var delta = _lastMousePosition.HasValue ? position - _lastMousePosition.Value : Vector2.zero;
                _lastMousePosition = position;
                _presses.Add(new PointerData { Pos = position, Delta = delta });
            }
            else
            {
                _lastMousePosition = null;
            }

            return _presses;
        }

        protected virtual void Update()
        {
            ControlUpdate();
        }
    }
}
