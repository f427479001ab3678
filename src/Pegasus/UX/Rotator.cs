using UnityEngine;

namespace Pegasus.UX
{
    /// <summary>
    /// Turns its object steadily; RotationSpeed is in degrees per second about each local axis.
    /// </summary>
    public class Rotator : MonoBehaviour
    {
        public Vector3 RotationSpeed;

        private void Update()
        {
            transform.localRotation *= Quaternion.Euler(RotationSpeed * Time.deltaTime);
        }
    }
}
