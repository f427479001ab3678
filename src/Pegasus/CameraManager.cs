/*
 * Holds serializable per-scene camera post-processing settings: vignette, colour lookup textures,
 * depth of field and bloom, plus separate vignette and depth-of-field values for dialogue.
 * CameraTarget names a combat camera focus of none, the user or the target.
 */
using DG.Tweening;
using Pegasus.Combat;
using Pegasus.Core;
using System;
using UnityEngine;

namespace Pegasus
{
    [Serializable]
    public struct SceneCameraSettingsData
    {
        #region Vignette
        public bool VignetteEnabled;
        public float VignetteIntensity;
        public float VignetteChromaticAberration;

        #endregion

        #region unity post ppe

        #region AmplifyColorEffect
        public bool AmplifyColorEffectEnabled;

        public float AmplifyColorEffectBlendAmount;

        /// <summary>
        /// Texture references serialize as asset links, and any left unassigned are null.
        /// </summary>
        public Texture AmplifyColorEffectLutTexture;

        public Texture AmplifyColorEffectLutBlendTexture;

        #endregion


        public bool DepthOfFieldEnabled;
        public float DepthOfFieldFocalLength;
        public float DepthOfFieldFocalSize;
        public float DepthOfFieldAperture;
        public float DepthOfFieldMaxBlurSize;
        public Vector3 DepthOfFieldFocalPosition;

        #region Bloom
        public bool BloomEnabled;
        public float BloomThreshold;
        public float BloomIntensity;
        public Color BloomTint;
        #endregion
        #endregion

        #region Dialogue settings
        /// <summary>
        /// The dialogue values repeat the vignette and depth-of-field fields above but carry no
        /// focal position.
        /// </summary>
        public bool DialogueVignetteEnabled;
        public float DialogueVignetteIntensity;
        public float DialogueVignetteChromaticAberration;

        public bool DialogueDepthOfFieldEnabled;
        public float DialogueDepthOfFieldFocalLength;
        public float DialogueDepthOfFieldFocalSize;
        public float DialogueDepthOfFieldAperture;
        public float DialogueDepthOfFieldMaxBlurSize;
        #endregion
    }
}

namespace Pegasus.Combat
{
    /// <summary>
    /// None is 0, so a default-initialized CameraTarget means no target.
    /// </summary>
    public enum CameraTarget
    {
        None = 0,
        User = 1,
        Target = 2,
    }
}
