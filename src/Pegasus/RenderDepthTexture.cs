/*
 * Makes the attached camera render a depth texture, in edit mode as well as in play mode.
 */
using UnityEngine;

namespace Pegasus
{
    [ExecuteInEditMode]
    public class RenderDepthTexture : MonoBehaviour
    {
        private void Awake()
        {
            GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
        }
    }
}
