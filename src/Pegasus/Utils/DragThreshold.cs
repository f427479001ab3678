/*
 * Scales the EventSystem drag threshold with screen density at start. For example, a reference of
 * 160 DPI with 10 px on a 320 DPI screen gives round(2 × 10) = 20 px.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Pegasus.Utils
{
    public class DragThreshold : MonoBehaviour
    {
        [SerializeField]
        private float referenceDPI;
        [SerializeField]
        private int referencePixelDragThreshold;

        private void Start()
        {
            // Expects an EventSystem on this same GameObject.
            var eventSystem = GetComponent<EventSystem>();

            eventSystem.pixelDragThreshold = Mathf.RoundToInt((Screen.dpi / referenceDPI) * referencePixelDragThreshold);
        }
    }
}
