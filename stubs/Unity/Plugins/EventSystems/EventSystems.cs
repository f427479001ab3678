// Stand-in for UnityEngine.EventSystems (Unity's UI event system): the UI base behaviour, the
// pointer event data and the pointer/drag handler interfaces. Nothing raycasts: a host or test
// delivers pointer events by calling the handlers with a PointerEventData it builds.
namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class PointerEventData
    {
        public enum InputButton
        {
            Left = 0
        }

        public InputButton button { get; set; }

        /// <summary>Screen position of the pointer.</summary>
        public Vector2 position { get; set; }

        /// <summary>Camera of the press; null for a screen-space overlay canvas.</summary>
        public Camera pressEventCamera { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        /// <summary>Pixels a pointer must move before a drag starts.</summary>
        public int pixelDragThreshold { get; set; } = 10;
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}
