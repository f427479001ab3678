using System;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Externals;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
    /// <summary>
    /// A message with a title and one button. The button closes the popup and then calls the
    /// callback with true. With a help id a help button is shown, which opens that support FAQ.
    /// </summary>
    public class NotificationPopup : PopupBase
    {
        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private TextMeshProUGUI _message;
        [SerializeField] private TextMeshProUGUI _buttonText;
        [SerializeField] private Button _button;
        [SerializeField] private Button _helpButton;

        private Action<bool> _callback;
        private string _helpId;

        protected override void Awake()
        {
            base.Awake();
            _button.onClick.AddListener(OnButtonClicked);
            _helpButton.onClick.AddListener(OnHelpClicked);
        }

        public void Init(string title, string message, string buttonText, Action<bool> callback = null, string helpId = null)
        {
            _title.text = title;
            _message.text = message;
            _buttonText.text = buttonText;
            _callback = callback;
            _helpId = helpId;
            _helpButton.gameObject.SetActive(!string.IsNullOrEmpty(helpId));
        }

        public void OnButtonClicked()
        {
            Action<bool> callback = _callback;
            _callback = null;
            SingletonMonoBehaviour<PopupManager>.Instance.Close(this);

            if (callback != null)
            {
                callback(true);
            }
        }

        public void OnHelpClicked()
        {
            SingletonMonoBehaviour<HelpshiftManager>.Instance.ShowFAQ(_helpId);
        }
    }
}
