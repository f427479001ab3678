using System;
using UnityEngine;

namespace QuareTor.Sdk.UX.Popup
{
    /// <summary>
    /// Base of every popup, screen and HUD that PopupManager opens. PopupManager calls OnOpen after
    /// the opener's callback, OnClose before destroying the popup, and OnLanguageChanged while the
    /// popup is open and the language changes.
    /// </summary>
    public class PopupBase : MonoBehaviour
    {
        /// <summary>
        /// Raised when the popup's object is destroyed, whether closed or destroyed with its parent.
        /// </summary>
        public event Action Destroyed = () => { };

        protected virtual void Awake()
        {
        }

        public virtual void OnOpen()
        {
        }

        public virtual void OnClose()
        {
        }

        public virtual void OnLanguageChanged()
        {
        }

        private void OnDestroy()
        {
            Destroyed();
        }
    }
}
