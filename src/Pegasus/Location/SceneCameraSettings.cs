/*
 * Keeps one active set of skybox, camera and fog values for the scene. Enabling a component makes
 * it the current one and remembers the previous one. Disabling the current one hands control back
 * to the previous one, which then re-applies its own values.
 */
using UnityEngine;

namespace Pegasus.Location
{
    public class SceneCameraSettings : MonoBehaviour
    {

        public static SceneCameraSettings Instance { get { return s_instance; } }

        /// <summary>
        /// The current instance, and the top of a chain linked through _parent.
        /// </summary>
        static SceneCameraSettings s_instance = null;
        /// <summary>
        /// The instance that was current when this one was enabled, brought back when this one is
        /// disabled.
        /// </summary>
        private SceneCameraSettings _parent = null;

        /// <summary>
        /// Looked up lazily, so a camera that appears after this component is enabled is still
        /// picked up on a later apply.
        /// </summary>
        private MainCamera _mainCamera = null;
        public SceneCameraSettingsData CameraData;
        // Skybox
        public Material SkyBoxMaterial = null;

        // Fog
        public bool FogOn = false;
        public Color FogColor;
        public FogMode FogMode;
        public float FogStart = 0f;
        public float FogEnd;

        /// <summary>
        /// Changes the skybox only when a material is set; otherwise the existing skybox stays. Fog
        /// values are written on every call.
        /// </summary>
        public void UpdateSceneCameraSettings() {
            if(SkyBoxMaterial != null) {
                RenderSettings.skybox = SkyBoxMaterial;
            }

            if(MainCamera.Instance != null && _mainCamera == null) {
                _mainCamera = MainCamera.Instance;
            }
            if(_mainCamera != null) {
                _mainCamera.ApplySceneCameraSettings(CameraData);
            }

            RenderSettings.fog = FogOn;
            RenderSettings.fogMode = FogMode.Linear;
            RenderSettings.fogColor = FogColor;
            RenderSettings.fogStartDistance = FogStart;
            RenderSettings.fogEndDistance = FogEnd;
        }

        private void OnEnable() {
            _parent = s_instance;
            s_instance = this;
            s_instance.UpdateSceneCameraSettings();
        }

        private void OnDisable() {
            // A component that is not on top leaves the chain as it is, so only disabling the
            // current one changes what is applied.
            if (s_instance == this) {
                s_instance = _parent;
                if(s_instance) {
                    s_instance.UpdateSceneCameraSettings();
                }
            }
        }
    }
}
