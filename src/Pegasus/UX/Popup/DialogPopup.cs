/*
 * Shows a yes/no confirmation. Init fills the title, the message and both button labels, and
 * stores an optional callback. OnButtonClicked closes the popup through the popup manager and then
 * passes the pressed answer to that callback.
 */
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Pegasus.UX.Popup
{
    public class DialogPopup : PopupBase
    {
        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private TextMeshProUGUI _notification;
        [SerializeField] private TextMeshProUGUI _buttonYesText;
        [SerializeField] private TextMeshProUGUI _buttonNoText;

        private UnityAction<bool> _callback;

        public void Init(string title, string notificaton, string buttonTextYes, string buttonTextNo, UnityAction<bool> callback = null)
        {
            _title.text = title;
            _notification.text = notificaton;
            _buttonYesText.text = buttonTextYes;
            _buttonNoText.text = buttonTextNo;
            _callback = callback;
        }

        public void OnButtonClicked(bool yes)
        {
            // The popup is closed before the callback runs. With no callback stored, a click only
            // closes it.
            SingletonMonoBehaviour<PopupManager>.Instance.Close<DialogPopup>();
            if (_callback != null)
            {
                _callback(yes);
            }
        }
    }
}
