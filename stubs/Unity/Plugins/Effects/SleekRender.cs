// Stand-in for the SleekRender post-processing plug-in (namespace SleekRender): the bloom
// settings asset and the camera component holding it; nothing is rendered.
using UnityEngine;

namespace SleekRender
{
    public class SleekRenderSettings : ScriptableObject
    {
        public bool bloomEnabled;
        public float bloomThreshold;
        public float bloomIntensity;
        public Color bloomTint;
    }

    public class SleekRenderPostProcess : MonoBehaviour
    {
        public SleekRenderSettings settings;
    }
}
