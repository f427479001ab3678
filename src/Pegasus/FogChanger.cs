/*
 * Each frame sets the scene's global fog color to a blend that swings back and forth between two
 * colors.
 */
using UnityEngine;

namespace Pegasus
{
    public class FogChanger : MonoBehaviour
    {
        public Color ColorA = Color.green;
        public Color ColorB = Color.red;
        public float LerpTime = 1.0f;
        Color lerpedColor = Color.white;

        void Update()
        {
            // PingPong runs 0 to LerpTime and back, while Lerp clamps t at 1, so a LerpTime above
            // 1 holds ColorB for part of each cycle.
            lerpedColor = Color.Lerp(ColorA, ColorB, Mathf.PingPong(Time.time, LerpTime));
            RenderSettings.fogColor = lerpedColor;

        }
    }
}
