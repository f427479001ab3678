using System;
using Pegasus.Location;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Pegasus.Navigation
{
    /// <summary>
    /// Sits on the location's input canvas. It turns drags into events for the camera and starts a
    /// tap on the street character under the pointer; a drag cancels that tap.
    /// </summary>
    public class InputHandler : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class InputEvent : UnityEvent<InputHandler> { }

        public InputEvent OnDragStart = new InputEvent();
        public InputEvent OnDragMove = new InputEvent();
        public InputEvent OnDragEnd = new InputEvent();

        private CharacterNode _pressedNode;

        public static InputHandler Instance { get; private set; }

        /// <summary>
        /// Screen position of the pointer in the current drag.
        /// </summary>
        public Vector2 DragPosition { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _pressedNode = null;

            Ray ray = MainCamera.Instance.Camera.ScreenPointToRay(eventData.position);
            RaycastHit raycastHit;
            if (Physics.Raycast(ray, out raycastHit, float.MaxValue, ~0))
            {
                _pressedNode = raycastHit.collider.GetComponent<CharacterNode>();
                if (_pressedNode != null)
                {
                    _pressedNode.OnPointerDown();
                }
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (_pressedNode != null)
            {
                _pressedNode.CancelButtonPress();
                _pressedNode = null;
            }

            DragPosition = eventData.position;
            OnDragStart.Invoke(this);
        }

        public void OnDrag(PointerEventData eventData)
        {
            DragPosition = eventData.position;
            OnDragMove.Invoke(this);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            DragPosition = eventData.position;
            OnDragEnd.Invoke(this);
        }
    }
}
