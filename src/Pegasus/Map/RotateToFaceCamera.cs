using UnityEngine;

namespace Pegasus.Map
{
    /// <summary>
    /// Keeps a map marker turned towards the map camera.
    /// </summary>
    public class RotateToFaceCamera : MonoBehaviour
    {
        public Camera cameraToFace;

        private void LateUpdate()
        {
            if (cameraToFace != null)
            {
                transform.rotation = cameraToFace.transform.rotation;
            }
        }
    }
}
