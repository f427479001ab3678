/*
 * Runs the scene flow for location changes. A single-mode load of a dummy scene clears the loaded
 * scenes. A spinner scene and the location scene are then loaded additively. The spinner scene
 * stays loaded, and its roots are hidden or shown around each trip. Travelling plays the start
 * transition, unloads the old location and its asset bundle, and fetches the new bundle if needed.
 * It loads the new scene held back at 90%, plays the end transition, and only then activates the
 * scene. The street HUD closes at the start of a trip and reopens once a location is active.
 */
using QuareTor.Sdk.AssetBundleManager;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using System.Collections;
using Pegasus.ClientAnalytics;
using Pegasus.Model;
using Pegasus.UX.Popup;
using UnityEngine;
using UnityEngine.SceneManagement;
using Scene = UnityEngine.SceneManagement.Scene;

namespace Pegasus.Location
{

    public class TransitionManager : MonoBehaviour
    {
        [Header("Spinner")]
        [SerializeField] private string _spinnnerSceneName;

        /// <summary>
        /// Build indexes found in Start, which must run before either coroutine loads by index.
        /// </summary>
        private int _dummySceneIndex;
        private int _spinnerSceneIndex;
        /// <summary>
        /// The scene name used to unload the current location and its bundle on the next trip.
        /// </summary>
        private string _currentLocationSceneName;

        // Workaround for :
        // - black rectangles in scene, empty in Editor
        // - random GC.Alloc() spike (random frame) that delay respawn of new location scene after spinner_loading_screen
        // Value can change from lower thread priority loading / faster asset loading to lower GC.Alloc spikes
        // Then always try to balance the trade off ...
        private ThreadPriority _backGroundLoadingPriority;
        private int _asyncUploadBufferSize;
        private int _asyncUploadTimeSlice;

        [Header("Timing")]
        [SerializeField] float _waitBetweenTransitions = 0.5f;
        [SerializeField] float _waitAtTheEnd = 0.1f;

        void Start()
        {
            // GetBuildIndexByScenePath returns -1 when the scene is not in the build settings.
            _spinnerSceneIndex = SceneUtility.GetBuildIndexByScenePath(_spinnnerSceneName);
            _dummySceneIndex = SceneUtility.GetBuildIndexByScenePath("DummyLoadingScene");
            Debug.Log($"Spinner scene is {_spinnnerSceneName} [{_spinnerSceneIndex}]");
        }

        public void LoadInitialScenes(string locationId, System.Func<bool> canStartTransition)
        {
            GameManager gm = SingletonMonoBehaviour<GameManager>.Instance;
            // The coroutine runs on GameManager rather than on this component.
            gm.StartCoroutine(CoLoadInitialScenes(locationId, canStartTransition));
        }
        private IEnumerator CoLoadInitialScenes(string locationId, System.Func<bool> canStartTransition)
        {
            var mapLocations = SingletonMonoBehaviour<GameManager>.Instance
                .Pipeline.ContentManager.GetContent<MapLocationsList>("BinaryGed/MapLocationsList");
            // Finds the location whose Id matches and takes the name of its scene.
            _currentLocationSceneName = mapLocations.Find(item => item.Id == locationId).LocationScene;

            if (!AssetBundleManager.Instance.HasAssetBundlesForAsset(_currentLocationSceneName))
            {
                bool downloading = true;
                bool downloadFailed = false;
                AssetBundleManager.Instance.DownloadAssetBundlesForAsset(_currentLocationSceneName,
                    () => downloading = false,
                    (error) => { downloadFailed = true; downloading = false; },
                    (progress) => { });

                while (downloading) yield return null;
                // A failed download ends the coroutine with this exception before any scene is
                // loaded.
                if (downloadFailed) throw new System.Exception("Error downloading asset bundle");
            }

            // A single-mode load, so every scene loaded before it, including a previous location,
            // is unloaded first.
            yield return SceneManager.LoadSceneAsync(_dummySceneIndex);
            AsyncOperation spinnerOp = SceneManager.LoadSceneAsync(_spinnerSceneIndex, LoadSceneMode.Additive);
            spinnerOp.allowSceneActivation = true;

            AsyncOperation locationOp = AssetBundleManager.Instance.LoadSceneAsync(_currentLocationSceneName, LoadSceneMode.Additive);
            // With activation off, Unity stops the load at progress 0.9 until activation is
            // allowed.
            locationOp.allowSceneActivation = false;

            // 0.9 is the point where both loads have finished loading and are only waiting to
            // activate.
            while (spinnerOp.progress < 0.9f || locationOp.progress < 0.9f)
            {
                yield return null;
            }

            System.GC.Collect();
            // The spinner activates as soon as it loads, since a held load would stall the location
            // load queued after it; the location waits at 0.9 for the caller.
            while (!spinnerOp.isDone)
            {
                yield return null;
            }

            Scene spinnerScene = SceneManager.GetSceneByBuildIndex(_spinnerSceneIndex);
            GameObject[] rootObjects = spinnerScene.GetRootGameObjects();
            for (int i = 0; i < rootObjects.Length; ++i)
            {
                // The spinner stays loaded but hidden so CoTravelToLocation can show it again
                // without reloading it.
                rootObjects[i].SetActive(false);
            }

            // The caller decides when the location may appear; the load stays parked at 0.9 until
            // then.
            while (!canStartTransition.Invoke())
            {
                yield return null;
            }

            locationOp.allowSceneActivation = true;
            while (!locationOp.isDone)
            {
                yield return null;
            }

            // A user who has not finished the first-time experience sees only a limited set of HUD
            // widgets.
            SingletonMonoBehaviour<PopupManager>.Instance.Open<StreetHUD>(
                PopupManager.OpenFlags.Additive, streetHUD =>
                {
                    if (!SingletonMonoBehaviour<FirstTimeUserExperience.FTUEManager>.Instance.IsFTUEComplete())
                    {
                        streetHUD.ToggleLimitedWidgets(true);
                    }
                    FpsStatistics.Instance.StartRecording(locationId);

                    SingletonMonoBehaviour<GameManager>.Instance.SetChatTicker(streetHUD.ChatTickerPosition);
                });
        }

        public void TravelToLocation(string locationId)
        {
            // Runs on this component, unlike the initial load, which runs on GameManager.
            StartCoroutine(CoTravelToLocation(locationId));
        }
        private IEnumerator CoTravelToLocation(string locationId)
        {
            Debug.Log("Travel to location " + locationId);

            // Save system settings & setup loading priority for minimum GC.Alloc
            _backGroundLoadingPriority = Application.backgroundLoadingPriority;
            _asyncUploadBufferSize = QualitySettings.asyncUploadBufferSize;
            _asyncUploadTimeSlice = QualitySettings.asyncUploadTimeSlice;
            Application.backgroundLoadingPriority = ThreadPriority.Low;
            // asyncUploadBufferSize is in megabytes and asyncUploadTimeSlice in milliseconds per
            // frame, so uploads use a small buffer and a short slice.
            QualitySettings.asyncUploadBufferSize = 2;
            QualitySettings.asyncUploadTimeSlice = 10;

            SingletonMonoBehaviour<PopupManager>.Instance.Close<StreetHUD>();
            // Looks up the spinner scene loaded by CoLoadInitialScenes; its roots are reused at
            // the end to hide it again.
            Scene spinnerScene = SceneManager.GetSceneByBuildIndex(_spinnerSceneIndex);
            GameObject[] rootObjects = spinnerScene.GetRootGameObjects();
            for (int i = 0; i < rootObjects.Length; ++i)
            {
                rootObjects[i].SetActive(true);
            }

            Scene oldLocationScene = SceneManager.GetSceneByName(_currentLocationSceneName);
            GameObject[] oldRootObjects = oldLocationScene.GetRootGameObjects();
            for (int i = 0; i < oldRootObjects.Length; ++i)
            {
                oldRootObjects[i].SetActive(false);
            }
            
            // The camera stays off until the new location is active.
            MainCamera.Instance.Camera.enabled = false;
            float startDuration = TransitionController.Instance.PlayStartTransition();
            // Waits the full length of the start timeline before unloading anything.
            yield return new WaitForSeconds(startDuration);

            AsyncOperation unloadOp = SceneManager.UnloadSceneAsync(_currentLocationSceneName);
            while (!unloadOp.isDone)
            {
                yield return null;
            }

            bool unloading = true;
            // The bundle is unloaded by its lower-cased scene name. The true flag is passed along
            // with a callback that reports when the unload is done.
            AssetBundleManager.Instance.UnloadAssetBundle(_currentLocationSceneName.ToLower(), true,
                () => unloading = false);
            while (unloading)
            {
                yield return null;
            }

            yield return new WaitForSeconds(_waitBetweenTransitions);

            var mapLocations = SingletonMonoBehaviour<GameManager>.Instance
                .Pipeline.ContentManager.GetContent<MapLocationsList>("BinaryGed/MapLocationsList");
            _currentLocationSceneName = mapLocations.Find(item => item.Id == locationId).LocationScene;

            if (!AssetBundleManager.Instance.HasAssetBundlesForAsset(_currentLocationSceneName))
            {
                bool downloading = true;
                // The download popup only signals that it is finished, so this path has no failure
                // branch before loading.
                SingletonMonoBehaviour<PopupManager>.Instance.Open<DownloadPopup>(
                    PopupManager.OpenFlags.Additive | PopupManager.OpenFlags.SortOnTop,
                    popup => popup.DownloadAssets(new[] { _currentLocationSceneName }, () => downloading = false)
                );
                while (downloading) yield return null;
            }

            AsyncOperation locationOp = AssetBundleManager.Instance.LoadSceneAsync(_currentLocationSceneName, LoadSceneMode.Additive);
            locationOp.allowSceneActivation = false;
            while (locationOp.progress < 0.9f)
            {
                yield return null;
            }

            // Restore system settings
            Application.backgroundLoadingPriority = _backGroundLoadingPriority;
            QualitySettings.asyncUploadBufferSize = _asyncUploadBufferSize;
            QualitySettings.asyncUploadTimeSlice = _asyncUploadTimeSlice;

            float duration = TransitionController.Instance.PlayEndTransition();
            yield return new WaitForSeconds(duration);
            // An extra pause after the end timeline before the spinner is hidden and the location
            // activated.
            yield return new WaitForSeconds(_waitAtTheEnd);

            for (int i = 0; i < rootObjects.Length; ++i)
            {
                rootObjects[i].SetActive(false);
            }

            System.GC.Collect();
            // Activation is allowed only after the spinner is hidden and a collection has run.
            locationOp.allowSceneActivation = true;

            while (!locationOp.isDone)
            {
                yield return null;
            }

            MainCamera.Instance.Camera.enabled = true;
            SingletonMonoBehaviour<PopupManager>.Instance.Open<StreetHUD>(PopupManager.OpenFlags.Additive, (hud) =>
            {
                SingletonMonoBehaviour<GameManager>.Instance.SetChatTicker(hud.ChatTickerPosition);
                FpsStatistics.Instance.StartRecording(locationId);
            });
        }
    }
}
