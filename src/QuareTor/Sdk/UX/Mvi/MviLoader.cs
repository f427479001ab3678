using System;
using QuareTor.Sdk.UX.Mvi.Bindings;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuareTor.Sdk.UX.Mvi
{
    /// <summary>
    /// An object which when created loads a scene with a given name as an overlay (useful for UI dialogs), binds to the given view model
    /// then calls the callback and destroys itself
    /// </summary>
    public class MviLoader : MonoBehaviour
    {
        /// <summary>
        /// Loads a dialog scene additively, binds it when it is done, then destroys itself.
        /// </summary>
        private AsyncOperation _sceneLoadOperation;
        private string _dialogName;
        private ViewModelBase _viewModel;
        private Action<MviController> _completeCallback;

        private void Update()
        {
            // Polled once per frame. The load counts as finished only once the async operation
            // reports isDone.
            if (_sceneLoadOperation != null && _sceneLoadOperation.isDone)
            {
                MviController controller = CompleteSceneLoad();
                controller.Bind(_viewModel);
                
                if (_completeCallback != null)
                {
                    _completeCallback(controller);
                }

                // The loader removes itself after a single completion.
                Destroy(gameObject);
            }
        }

        private void Bind(string dialogName, ViewModelBase viewModel, Action<MviController> completeCallback)
        {
            _dialogName = dialogName;
            _viewModel = viewModel;
            _completeCallback = completeCallback;

            _sceneLoadOperation = SceneManager.LoadSceneAsync(_dialogName, LoadSceneMode.Additive);
        }

        /// <summary>
        /// Create an instance of this class to bind a loaded scene to
        /// </summary>
        /// <param name="dialogName">Name of the derived dialog scene</param>
        /// <param name="viewModel">View model to bind with</param>
        /// <param name="target">Target gameobject to use as a parent</param>
        /// <param name="completeCallback">Callback when complete</param>
        public static void Bind(string dialogName, ViewModelBase viewModel, Component target, Action<MviController> completeCallback = null)
        {
            var loader = new GameObject();
            loader.name = "Loader for " + dialogName;
            // The loader's parent becomes the parent of the dialog's controller, so target must
            // stay alive until the load completes.
            loader.transform.SetParent(target.transform);

            MviLoader mviLoader = loader.AddComponent<MviLoader>();
            mviLoader.Bind(dialogName, viewModel, completeCallback);
        }

        /// <summary>
        /// Complete the real of loading the view model and linking in the assets of the loaded scene
        /// </summary>
        /// <returns>The loaded and initialized MviController</returns>
        private MviController CompleteSceneLoad()
        {
            // Cleared first, so that an exception below does not make Update retry the same load
            // every frame.
            _sceneLoadOperation = null;

            // The scene is found by name, so the dialog name must match the loaded scene's name.
            Scene scene = SceneManager.GetSceneByName(_dialogName);

            GameObject dialogCanvas = null;
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                if (root.GetComponent<Canvas>() != null)
                {
                    if (dialogCanvas != null)
                    {
                        throw new InvalidOperationException("The loaded dialog scene may not have multiple Canvases");
                    }

                    dialogCanvas = root;
                }
            }

            if (dialogCanvas == null)
            {
                throw new InvalidOperationException("The loaded dialog scene must have Canvas");
            }

            // Only the canvas's one child moves across. Anything else in the scene is lost when it
            // is unloaded.
            if (dialogCanvas.transform.childCount != 1)
            {
                throw new InvalidOperationException("The canvas in dialog scene should have exactly one child gameobject");
            }

            MviController controller = dialogCanvas.transform.GetChild(0).GetComponent<MviController>();

            if (controller == null)
            {
                throw new InvalidOperationException("The child of canvas should have one MviController");
            }

            // The controller is moved into the target's hierarchy before the unload, so that it
            // survives the unload.
            controller.transform.SetParent(gameObject.transform.parent.transform);
            SceneManager.UnloadSceneAsync(scene); // make sure everything from the dialog scene is destroyed except the mvi controller

            return controller;
        }
    }
}
