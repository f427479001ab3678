/*
 * Loading popup that copies the game manager's current loading-state text into its info label
 * every frame.
 */
namespace Pegasus.UX.Popup
{
    using QuareTor.Sdk.Core;
    using QuareTor.Sdk.UX.Popup;

    using UnityEngine;
    using TMPro;

    public class LoadingScreen : PopupBase
    {
        [SerializeField]
        protected TextMeshProUGUI _infoText;

        public void Update()
        {
            UpdateLoadingState();
        }

        public void UpdateLoadingState()
        {
            _infoText.text = SingletonMonoBehaviour<GameManager>.Instance.GetLoadingState();
        }
    }
}
