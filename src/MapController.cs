/*
 * Drives a pannable, pinch-zoomable map image from pointer input every frame. ControlUpdate reads
 * the current presses: one press pans, two presses zoom, and anything else lets a focus animation
 * move the offset toward a target set by FocusOnCoordinates. Touch input cancels any pending focus
 * target. After each branch the offset is clamped so the scaled map keeps covering the canvas,
 * then written to the background's anchored position and scale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Input;
using QuareTor.Sdk.UX.Popup;

public class MapController : ControlBase {

    [SerializeField]
    private RectTransform _mapBackground;
    [SerializeField]
    private RectTransform _canvas;

    [Serializable]
    public class MapOffsetEvent : UnityEvent<Vector2> { }

    public float ZoomSpeed;
    public float PanSpeed;
    public float FocusSpeed;

    public float EditorZoomSpeed = 150f;

    public float MinCameraZoom;
    public float MaxCameraZoom;

    private float _zoom = 1f;
    private Vector2 _mapStartPosition = Vector2.zero;

    private float _prevDistance;
    private Vector2 _prevPan;
    public Vector2 _mapOffset;
    private Vector2 _panMin;
    private Vector2 _panMax;

    private Vector2? _panTarget;

    public Vector2 MapFocusOffset;

    public MapOffsetEvent OnMapOffsetChanged;


    public override void ControlUpdate() {
        var presses = GetPresses();
        switch (presses.Count) {
            case 1:
                Pan(presses);
                _panTarget = null;
                // A one-finger drag also closes any open map info popup.
                SingletonMonoBehaviour<PopupManager>.Instance.Close<Pegasus.UX.Popup.MapInfoPopup>();
                break;
            case 2:
                Zoom(presses);
                _panTarget = null;
                break;
            default:
                // Zeroing the distance makes the first frame of the next pinch record a baseline
                // only.
                _prevDistance = 0;
                PanTowardsTarget();
                break;
        }

        ClampOffset(ref _mapOffset);

        _mapBackground.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(_mapStartPosition.x + _mapOffset.x, _mapStartPosition.y + _mapOffset.y);
        _mapBackground.transform.localScale = new Vector3(_zoom, _zoom, 1f);
    }

    private void PanTowardsTarget() {
        if (_panTarget.HasValue) {
            _mapOffset += ((_panTarget - _mapOffset).Value.normalized * FocusSpeed);
            OnMapOffsetChanged.Invoke(_mapOffset);
            // Each frame moves FocusSpeed units toward the target; it snaps when within one step,
            // or when both axes sit at a clamp limit and the target can't be reached.
            if ((_panTarget - _mapOffset).Value.magnitude < FocusSpeed || IsClamped()) {
                _mapOffset = _panTarget.Value;
                _panTarget = null;
                if (_onPanComplete != null) {
                    _onPanComplete();
                    _onPanComplete = null;
                }
            }
        }
    }

    private bool IsClamped() {
        return (_mapOffset.y == _panMin.y || _mapOffset.y == _panMax.y) && (_mapOffset.x == _panMin.x || _mapOffset.x == _panMax.x);
    }

    private void Zoom(List<PointerData> points) {
        var pointerData1 = points[0];
        var pointerData2 = points[1];

        var distance = Vector2.Distance(pointerData1.Pos, pointerData2.Pos);
        // Changes of 3 pixels or less are ignored. E.g. a pinch widening from 200 to 260 on a
        // 1080-wide screen with ZoomSpeed 2 adds 60/1080*2 ≈ 0.11.
        if (Mathf.Abs(_prevDistance - distance) > 3 && _prevDistance > 0) {
            _zoom += (distance - _prevDistance) / Screen.width * ZoomSpeed;
            _zoom = Mathf.Clamp(_zoom, MinCameraZoom, MaxCameraZoom);
        }

        _prevDistance = distance;
    }

    private void Pan(List<PointerData> points) {
        var pan = points[0].Delta * PanSpeed;
        var prevMag = _prevPan.magnitude;
        // When the previous frame's pan was zero, this frame only stores the delta and doesn't
        // move the map.
        if (prevMag > 0) {
            _mapOffset.y += pan.y;
            _mapOffset.x += pan.x;

            OnMapOffsetChanged.Invoke(_mapOffset);
        }

        _prevPan = pan;
    }

    private void ClampOffset(ref Vector2 offsetToClamp) {
        // Half the scaled map minus half the canvas is how far it can shift before an edge shows;
        // a 2000-high map at zoom 1 in a 1000-high canvas allows ±500. A smaller map is pinned at
        // 0.
        _panMax.y = (_mapBackground.sizeDelta.y * _zoom) / 2 - _canvas.sizeDelta.y / 2;
        if (_panMax.y < 0) _panMax.y = 0;
        _panMin.y = -_panMax.y;

        _panMax.x = (_mapBackground.sizeDelta.x * _zoom) / 2 - _canvas.sizeDelta.x / 2;
        if (_panMax.x < 0) _panMax.x = 0;
        _panMin.x = -_panMax.x;

        offsetToClamp.y = Mathf.Clamp(offsetToClamp.y, _panMin.y, _panMax.y);
        offsetToClamp.x = Mathf.Clamp(offsetToClamp.x, _panMin.x, _panMax.x);
    }

    public void CenterMapToCoordinates(float x, float y) {
        // The offset is negated so the given point moves to the centre; the next ControlUpdate
        // clamps it.
        _mapOffset.x = -x;
        _mapOffset.y = -y;
    }

    private Action _onPanComplete;

    internal void FocusOnCoordinates(Vector2 target, Action onPanComplete = null) {
        _onPanComplete = onPanComplete;
        target += MapFocusOffset;

        // Clamping the target keeps the focus animation ending at an offset ControlUpdate won't
        // change.
        target = -target;

        ClampOffset(ref target);

        _panTarget = target;
    }
}
