/*
 * Pushes the nearest SceneShaderSettings to the shaders every frame, so values changed by an
 * animation take effect at once.
 */
using UnityEngine;

namespace Pegasus.Location
{
    public class SceneShaderSettingsAnimator : MonoBehaviour
    {
        private SceneShaderSettings sceneShaderSettings;

        public void OnEnable()
        {
            // The search also checks this GameObject before its parents.
            sceneShaderSettings = GetComponentInParent<SceneShaderSettings>();
        }

        public void Update()
        {
            sceneShaderSettings.ApplySceneShaderSettings();
        }
    }
}
