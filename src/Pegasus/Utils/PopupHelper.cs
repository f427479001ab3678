using UnityEngine;

namespace Pegasus.Utils
{
    /// <summary>
    /// Lets popups that bring their own lighting keep the scene's skybox and fog and put them back
    /// when they close.
    /// </summary>
    public static class PopupHelper
    {
        /// <summary>
        /// The current skybox and fog; setting it applies all of them.
        /// </summary>
        public static SceneSettings SceneSetting
        {
            get
            {
                return new SceneSettings
                {
                    skybox = RenderSettings.skybox,
                    fogOn = RenderSettings.fog,
                    fogColor = RenderSettings.fogColor,
                    fogStartDistance = RenderSettings.fogStartDistance,
                    fogEndDistance = RenderSettings.fogEndDistance,
                };
            }
            set
            {
                RenderSettings.skybox = value.skybox;
                RenderSettings.fog = value.fogOn;
                RenderSettings.fogColor = value.fogColor;
                RenderSettings.fogStartDistance = value.fogStartDistance;
                RenderSettings.fogEndDistance = value.fogEndDistance;
            }
        }
    }
}
