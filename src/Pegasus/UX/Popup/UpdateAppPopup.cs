/*
 * Stores an optional callback in Show and, when the confirm button is clicked, closes the popup
 * through the popup manager before invoking that callback.
 */
using System;
using QuareTor.Sdk.UX.Popup;

namespace Pegasus.UX.Popup
{
    public class UpdateAppPopup : PopupBase
    {
        private Action _callback;
        
        public void Show(Action callback = null)
        {
            _callback = callback;
        }

        public void OnButtonConfirmClick()
        {
            QuareTor.Sdk.Core.SingletonMonoBehaviour<PopupManager>.Instance.Close<UpdateAppPopup>();
            Callback();
        }

        public void Callback()
        {
            if(_callback != null)
                _callback();
        }
    }
}
