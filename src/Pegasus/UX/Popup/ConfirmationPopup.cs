/*
 * Shows a two-button prompt with caller-supplied texts and reports the choice once through a
 * stored callback with true for the positive button and false for the negative one.
 */
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using UnityEngine;
using UnityEngine.Events;
using TMPro;

namespace Pegasus.UX.Popup
{
    public class ConfirmationPopup : PopupBase
    {
        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private TextMeshProUGUI _message;

        [SerializeField] private TextMeshProUGUI _buttonPositiveText;
        [SerializeField] private TextMeshProUGUI _buttonNegativeText;
        

        private UnityAction<bool> _callback;

        public void Show(string title, string message, string buttonPositiveText, string buttonNegativeText, UnityAction<bool> callback = null)
        {
            _title.text = title;
            _message.text = message;

            _buttonPositiveText.text = buttonPositiveText;
            _buttonNegativeText.text = buttonNegativeText;

            // Each Show replaces the stored callback, so only the most recent caller is answered.
            _callback = callback;
        }

        public void OnButtonPositiveClick()
        {
            // The popup closes before the callback runs, so the callback may open another popup
            // without this one on top.
            SingletonMonoBehaviour<PopupManager>.Instance.Close<ConfirmationPopup>();
            Callback(true);
        }

        public void OnButtonNegativeClick()
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Close<ConfirmationPopup>();
            Callback(false);
        }

        public void Callback(bool accepted)
        {
            // A null callback makes the answer a no-op.
            if (_callback != null)
                _callback(accepted);
        }
    }

}
