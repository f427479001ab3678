/*
 * A popup base that adds its own baked lightmaps while it is open. OnOpen saves the shared
 * PopupHelper scene setting and then appends the popup's lightmaps to the global list. OnClose
 * puts back the saved setting and the light probes. Those probes are captured by
 * OpenBakedLightPopup before the popup opens, so a subclass opened any other way gets its scene
 * setting restored but not its probes.
 */
using System;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Utils;
using UnityEngine;
using UnityEngine.Rendering;

namespace Pegasus.UX.Popup
{
    public class BakedLightPopupBase : PopupBase
    {
        [Header("Baked Lightmap Data")] [SerializeField]
        private Texture2D[] _lightmaps;
        [SerializeField]
        private Texture2D[] _dirLightmaps;

        private LightProbes _previousLightProbes;
        private SceneSettings _previousSceneSettings;

        public override void OnOpen()
        {
            StorePreviousSceneSettings();
            ApplyLightmaps();
            
            base.OnOpen();
        }

        public override void OnClose()
        {
            if (_previousLightProbes != null)
            {
                LightmapSettings.lightProbes = _previousLightProbes;
            }

            RestorePreviousSceneSettings();
            
            base.OnClose();
        }

        /// <summary>
        /// Opens the popup and stores the current light probes.
        /// </summary>
        public static void OpenBakedLightPopup<T>(PopupManager.OpenFlags openFlags, Action<T> callback = null)
            where T : BakedLightPopupBase
        {
            // Read before Open is called, so these are the probes active before this popup opens.
            var lastLightProbes = LightmapSettings.lightProbes;
            
            SingletonMonoBehaviour<PopupManager>.Instance.Open<T>(openFlags, (T popup) =>
            {
                if (callback !=  null)
                {
                    callback(popup);
                }
                
                // Set after the caller's callback has run, so the callback cannot see it yet. If
                // it is left null, OnClose does not touch the probes.
                popup._previousLightProbes = lastLightProbes;
            });
        }
        
        private void StorePreviousSceneSettings()
        {
            _previousSceneSettings = PopupHelper.SceneSetting;
        }

        private void RestorePreviousSceneSettings()
        {
            PopupHelper.SceneSetting = _previousSceneSettings;
        }

        public void ApplyLightmaps()
        {
            var currentLightmaps = LightmapSettings.lightmaps;

            // If the popup's first lightmap is already in the list, it was appended earlier, so
            // the current list is kept and nothing is added twice.
            for (var i = 0; i < currentLightmaps.Length; i++)
            {
                if (currentLightmaps[i].lightmapColor == _lightmaps[0])
                {
                    LightmapSettings.lightmaps = currentLightmaps;
                    return;
                }
            }

            // Example: 3 scene lightmaps and 2 popup lightmaps make 5 slots, and the popup's go at
            // indices 3 and 4. _dirLightmaps must have at least as many entries as _lightmaps.
            var newLightmaps = new LightmapData[currentLightmaps.Length + _lightmaps.Length];

            currentLightmaps.CopyTo(newLightmaps, 0);

            for (var i = 0; i < _lightmaps.Length; i++)
            {
                newLightmaps[i + currentLightmaps.Length] = new LightmapData();

                newLightmaps[i + currentLightmaps.Length].lightmapColor = _lightmaps[i];
                newLightmaps[i + currentLightmaps.Length].lightmapDir = _dirLightmaps[i];
            }

            LightmapSettings.lightmaps = newLightmaps;
        }
    }
}
