using UnityEngine;
using UnityEngine.EventSystems;

namespace Pegasus.UX.CharacterRoster
{
    /// <summary>
    /// Turns the shown character about the vertical axis while the player drags sideways over this
    /// object. _degreesPerPixel sets how far one pixel of drag turns it.
    /// </summary>
    public class CharacterRotator : MonoBehaviour, IBeginDragHandler, IDragHandler
    {
        [SerializeField] private Transform _target;
        [SerializeField] private float _degreesPerPixel = 0.5f;

        private float _angle;
        private float _lastPointerX;

        public void OnBeginDrag(PointerEventData eventData)
        {
            _lastPointerX = eventData.position.x;
        }

        /// <summary>
        /// Dragging to the left turns the character to its right.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            _angle += (_lastPointerX - eventData.position.x) * _degreesPerPixel;
            _lastPointerX = eventData.position.x;
            _target.localRotation = Quaternion.Euler(0f, _angle, 0f);
        }

        /// <summary>
        /// Faces the character forward again, as a newly shown one should.
        /// </summary>
        public void ResetRotation()
        {
            _angle = 0f;
            _target.localRotation = Quaternion.identity;
        }
    }
}
