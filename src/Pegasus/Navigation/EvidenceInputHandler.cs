/*
 * On a pointer press, casts a ray from the main camera through the pointer's screen position and
 * forwards the press to a SpecialEvidenceItem on the collider hit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Pegasus.Navigation
{
    public class EvidenceInputHandler : MonoBehaviour, IPointerDownHandler
    {
        public void OnPointerDown(PointerEventData eventData)
        {
            Ray ray = MainCamera.Instance.Camera.ScreenPointToRay(eventData.position);
            RaycastHit raycastHit;
            // Bit mask selecting only the Evidences layer, so colliders on other layers cannot
            // block the ray.
            int layerMask = 1 << LayerMask.NameToLayer("Evidences");
            if (Physics.Raycast(ray, out raycastHit, float.MaxValue, layerMask))
            {
                SpecialEvidenceItem component = raycastHit.collider.GetComponent<SpecialEvidenceItem>();
                if (component != null)
                {
                    component.OnPointerDown();
                }
            }
        }
    }
}
