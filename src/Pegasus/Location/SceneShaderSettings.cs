/*
 * Supplies the global shader inputs for character lighting. These are two master intensities and a
 * colour and normal for each of four directional lights, A to D. Enabling a component makes it
 * current and pushes its values to every shader. Disabling the current one restores the previously
 * enabled instance and pushes that one's values again. This lets nested or additively loaded
 * scenes override the lighting for a while and then hand it back.
 */
using Pegasus.Location;
using UnityEngine;

namespace Pegasus.Location
{
    public class SceneShaderSettings : MonoBehaviour
    {
        public float CharacterDirectionalLightMasterIntensity = 1;
        public float CharacterProbeLightMasterIntensity = 1;

        public Color CharacterDirectionalLightAColor = Color.magenta;
        /// <summary>
        /// The w component of 1 is passed to the shader together with xyz.
        /// </summary>
        public Vector4 CharacterDirectionalLightANormal = new Vector4(0.5f, 0.75f, 0.5f, 1);
        /// <summary>
        /// Bearing and altitude are stored beside each light, but ApplySceneShaderSettings sends
        /// only the colour and normal.
        /// </summary>
        public int CharacterDirectionalLightABearing = 45;
        public int CharacterDirectionalLightAAltitude;

        public Color CharacterDirectionalLightBColor = Color.red;
        public Vector4 CharacterDirectionalLightBNormal = new Vector4(-0.5f, 0.75f, 0.5f, 1);
        public int CharacterDirectionalLightBBearing = 135;
        public int CharacterDirectionalLightBAltitude = 75;

        public Color CharacterDirectionalLightCColor = Color.cyan;
        public Vector4 CharacterDirectionalLightCNormal = new Vector4(0.5f, -0.75f, -0.5f, 1);
        public int CharacterDirectionalLightCBearing = 225;
        public int CharacterDirectionalLightCAltitude;

        public Color CharacterDirectionalLightDColor = Color.blue;
        public Vector4 CharacterDirectionalLightDNormal = new Vector4(-0.5f, -0.75f, -0.5f, 1);
        public int CharacterDirectionalLightDBearing = 315;
        public int CharacterDirectionalLightDAltitude;

        /// <summary>
        /// The instance whose values were pushed last by OnEnable or OnDisable.
        /// </summary>
        static SceneShaderSettings s_instance = null;
        /// <summary>
        /// The instance that was current before this one, brought back on disable.
        /// </summary>
        SceneShaderSettings parent;

		/// <summary>
		/// Global shader properties stay in force until the next call writes over them, so the last
		/// component to apply wins.
		/// </summary>
		public void ApplySceneShaderSettings()
        {
            Shader.SetGlobalFloat("_CharacterDirectionalLightMasterIntensity", CharacterDirectionalLightMasterIntensity);
            Shader.SetGlobalFloat("_CharacterProbeLightMasterIntensity", CharacterProbeLightMasterIntensity);

            Shader.SetGlobalColor("_CharacterDirectionalLightAColor", CharacterDirectionalLightAColor);
            Shader.SetGlobalVector("_CharacterDirectionalLightANormal", CharacterDirectionalLightANormal);

            Shader.SetGlobalColor("_CharacterDirectionalLightBColor", CharacterDirectionalLightBColor);
            Shader.SetGlobalVector("_CharacterDirectionalLightBNormal", CharacterDirectionalLightBNormal);

            Shader.SetGlobalColor("_CharacterDirectionalLightCColor", CharacterDirectionalLightCColor);
            Shader.SetGlobalVector("_CharacterDirectionalLightCNormal", CharacterDirectionalLightCNormal);

            Shader.SetGlobalColor("_CharacterDirectionalLightDColor", CharacterDirectionalLightDColor);
            Shader.SetGlobalVector("_CharacterDirectionalLightDNormal", CharacterDirectionalLightDNormal);
        }

        private void OnEnable()
        {
            parent = s_instance;
            s_instance = this;
            ApplySceneShaderSettings();
        }

		private void OnDisable()
        {
            // If another instance was enabled after this one, nothing changes here, and that
            // instance keeps its values in force.
            if (s_instance == this)
            {
                s_instance = parent;
                if (s_instance)
                {
                    s_instance.ApplySceneShaderSettings();
                }
            }
        }
    }
}
