/*
 * Shows a title and a notification. When its close button is pressed, it closes itself and then
 * invokes the optional callback with true.
 */
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Pegasus.UX.Popup
{
    public class GachaInfoPopup : PopupBase
    {
        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private TextMeshProUGUI _notification;
        
        /// <summary>
        /// This is null when no callback is given, and the null-conditional invoke then does
        /// nothing.
        /// </summary>
        private UnityAction<bool> _callback;

        public void Init(string title, string notificaton, UnityAction<bool> callback = null)
        {
            _title.text = title;
            _notification.text = notificaton;
            _callback = callback;
        }

        public void OnButtonCloseClick()
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Close<GachaInfoPopup>();
            _callback?.Invoke(true);
        }
    }
}
