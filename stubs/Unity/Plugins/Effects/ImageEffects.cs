// Stand-in for Unity's Standard Assets image effects (UnityStandardAssets.ImageEffects): camera
// effects as settings holders; nothing is rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class DepthOfField : MonoBehaviour
    {
        public float focalLength;
        public float focalSize;
        public float aperture;
        public float maxBlurSize;
        public Vector3 focalPosition;
    }

    public class VignetteAndChromaticAberration : MonoBehaviour
    {
        public float intensity;
        public float chromaticAberration;
    }
}
