using UnityEngine;

namespace Pegasus.UX.FTUE
{
    /// <summary>
    /// Struct that holds layer and camera depth information
    /// </summary>
    public struct LayerInformation
    {
        /// <summary>
        /// The layer
        /// </summary>
        public int Layer;

        /// <summary>
        /// The depth component of the camera
        /// </summary>
        public float Depth;

        /// <summary>
        /// The type of camera the layer resides in
        /// </summary>
        public CameraType CameraType;
    }
}
