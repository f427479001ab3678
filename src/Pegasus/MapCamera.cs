using System;
using System.Collections.Generic;
using QuareTor.Sdk.UX.Input;
using UnityEngine;

namespace Pegasus
{
    /// <summary>
    /// Moves the 3D map camera over the map plane: one finger pans, two fingers zoom, and a focus
    /// glides the camera to a map position. While a marker is selected the camera stays on it.
    /// </summary>
    public class MapCamera : ControlBase
    {
        /// <summary>
        /// Map units moved per pixel dragged at the default height.
        /// </summary>
        public static float sPanSpeed = 0.02f;

        [SerializeField]
        private Camera _camera;

        [SerializeField]
        private float _defaultHeight = 20f;

        [SerializeField]
        private float _minHeight = 10f;

        [SerializeField]
        private float _maxHeight = 30f;

        [SerializeField]
        private float _selectedHeight = 12f;

        [SerializeField]
        private float _zoomSpeed = 20f;

        /// <summary>
        /// Map units per second while gliding to a focus position.
        /// </summary>
        [SerializeField]
        private float _focusSpeed = 30f;

        private float _prevDistance;
        private bool _selected;
        private float _heightBeforeSelect;
        private Vector3? _target;
        private Action _onFocusComplete;

        /// <summary>
        /// Scale of the location icons, so they keep their size on screen while zooming.
        /// </summary>
        public float GetIconScale()
        {
            return _camera.transform.position.y / _defaultHeight;
        }

        /// <summary>
        /// Glides to the marker at (x, z), zooms in and holds there until DeSelectTarget.
        /// </summary>
        public void SelectTarget(float x, float z)
        {
            if (!_selected)
            {
                _heightBeforeSelect = _camera.transform.position.y;
            }

            _selected = true;
            _onFocusComplete = null;
            _target = new Vector3(x, _selectedHeight, z);
        }

        /// <summary>
        /// Zooms back out to the height from before the selection and gives panning back.
        /// </summary>
        public void DeSelectTarget()
        {
            if (_selected)
            {
                Vector3 position = _target ?? _camera.transform.position;
                _target = new Vector3(position.x, _heightBeforeSelect, position.z);
            }

            _selected = false;
        }

        /// <summary>
        /// Glides to the map position at the current height; onComplete runs once it arrives.
        /// A touch cancels the glide without calling it.
        /// </summary>
        public void FocusToPosition(Vector3 position, Action onComplete)
        {
            _target = new Vector3(position.x, _camera.transform.position.y, position.z);
            _onFocusComplete = onComplete;
        }

        public override void ControlUpdate()
        {
            List<PointerData> presses = GetPresses();
            if (!_selected && presses.Count == 1)
            {
                Pan(presses[0]);
                _target = null;
                _onFocusComplete = null;
            }
            else if (!_selected && presses.Count == 2)
            {
                Zoom(presses[0], presses[1]);
                _target = null;
                _onFocusComplete = null;
            }
            else
            {
                _prevDistance = 0;
                MoveTowardsTarget();
            }
        }

        private void Pan(PointerData press)
        {
            // Dragging moves the map with the finger, so the camera goes the opposite way.
            Vector3 delta = new Vector3(press.Delta.x, 0, press.Delta.y) * sPanSpeed * GetIconScale();
            _camera.transform.position -= delta;
        }

        private void Zoom(PointerData press1, PointerData press2)
        {
            float distance = Vector2.Distance(press1.Pos, press2.Pos);
            // The first two-finger frame only records the distance.
            if (_prevDistance > 0)
            {
                Vector3 position = _camera.transform.position;
                position.y = Mathf.Clamp(position.y - (distance - _prevDistance) / Screen.width * _zoomSpeed, _minHeight, _maxHeight);
                _camera.transform.position = position;
            }

            _prevDistance = distance;
        }

        private void MoveTowardsTarget()
        {
            if (!_target.HasValue)
            {
                return;
            }

            Vector3 toTarget = _target.Value - _camera.transform.position;
            float step = _focusSpeed * Time.deltaTime;
            if (toTarget.magnitude > step)
            {
                _camera.transform.position += toTarget.normalized * step;
            }
            else
            {
                _camera.transform.position = _target.Value;
                _target = null;
                Action onComplete = _onFocusComplete;
                _onFocusComplete = null;
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        }
    }
}
