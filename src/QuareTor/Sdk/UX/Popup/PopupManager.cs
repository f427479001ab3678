using System;
using System.Collections.Generic;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Globalization;
using UnityEngine;

namespace QuareTor.Sdk.UX.Popup
{
    /// <summary>
    /// Opens, orders and closes popups. Each popup is a child of this object, named after its type,
    /// and at most one popup of a type is open. The children are ordered bottom to top.
    /// </summary>
    public class PopupManager : SingletonMonoBehaviour<PopupManager>
    {
        [Flags]
        public enum OpenFlags
        {
            None = 0,
            /// <summary>
            /// Keeps the popups underneath open; without it they are closed.
            /// </summary>
            Additive = 1,
            /// <summary>
            /// Keeps the popup above every popup opened without this flag.
            /// </summary>
            SortOnTop = 2,
            /// <summary>
            /// Keeps the popup open when a popup without Additive opens; only Close or
            /// DestroyPopups remove it.
            /// </summary>
            ForceKeepOpen = 4,
            /// <summary>
            /// Stops game time while the popup is open.
            /// </summary>
            PauseGame = 8
        }

        private readonly List<PopupBase> _popups = new List<PopupBase>();
        private readonly Dictionary<PopupBase, OpenFlags> _flags = new Dictionary<PopupBase, OpenFlags>();
        private float _pausedTimeScale = 1f;
        private PopupBase _focused;

        /// <summary>
        /// Raised after a popup has opened: after the opener's callback and its OnOpen.
        /// </summary>
        public event Action<PopupBase> PopupOpened = popup => { };

        /// <summary>
        /// Raised with the new topmost popup whenever it changes, null when none is left.
        /// </summary>
        public event Action<PopupBase> FocusChanged = popup => { };

        private void Awake()
        {
            Localization.Instance.OnLanguageChanged += OnLanguageChanged;
        }

        private void OnDestroy()
        {
            Localization.Instance.OnLanguageChanged -= OnLanguageChanged;
        }

        public void Open<T>(Action<T> onOpened) where T : PopupBase
        {
            Open(OpenFlags.None, onOpened);
        }

        /// <summary>
        /// Opens the popup of type T, or brings the open one to the top, then calls onOpened with it
        /// before its OnOpen.
        /// </summary>
        public void Open<T>(OpenFlags flags = OpenFlags.None, Action<T> onOpened = null) where T : PopupBase
        {
            RemoveDestroyed();

            var popup = Find<T>();

            if ((flags & OpenFlags.Additive) == 0)
            {
                var others = _popups.FindAll(p => p != popup && (_flags[p] & OpenFlags.ForceKeepOpen) == 0);
                foreach (var other in others)
                {
                    CloseWithoutFocus(other);
                }
            }

            if (popup == null)
            {
                var go = new GameObject(typeof(T).Name);
                go.transform.SetParent(transform, false);
                popup = go.AddComponent<T>();
            }

            var wasPaused = IsGamePaused();
            if (_popups.Remove(popup))
            {
                _flags.Remove(popup);
            }

            Insert(popup, flags);
            UpdatePause(wasPaused);

            if (onOpened != null)
            {
                onOpened((T)popup);
            }

            popup.OnOpen();
            PopupOpened(popup);
            UpdateFocus();
        }

        public void Close<T>(Action onClosed = null) where T : PopupBase
        {
            RemoveDestroyed();

            var popup = Find<T>();
            if (popup != null)
            {
                Close(popup);
            }

            if (onClosed != null)
            {
                onClosed();
            }
        }

        /// <summary>
        /// Calls OnClose and destroys the popup's object.
        /// </summary>
        public void Close(PopupBase popup)
        {
            RemoveDestroyed();

            if (_popups.Contains(popup))
            {
                CloseWithoutFocus(popup);
                UpdateFocus();
            }
        }

        /// <summary>
        /// Calls back only when a popup of type T is open; nothing is opened.
        /// </summary>
        public void Get<T>(Action<T> onFound) where T : PopupBase
        {
            RemoveDestroyed();

            var popup = Find<T>();
            if (popup != null)
            {
                onFound((T)popup);
            }
        }

        public bool IsOpen<T>() where T : PopupBase
        {
            RemoveDestroyed();
            return Find<T>() != null;
        }

        public bool IsOpen(PopupBase popup)
        {
            RemoveDestroyed();
            return popup != null && _popups.Contains(popup);
        }

        /// <summary>
        /// Shows or hides an open popup without closing it.
        /// </summary>
        public void SetVisible(PopupBase popup, bool visible)
        {
            popup.gameObject.SetActive(visible);
        }

        public PopupBase FindTopmostPopup()
        {
            RemoveDestroyed();
            return _popups.Count > 0 ? _popups[_popups.Count - 1] : null;
        }

        /// <summary>
        /// Destroys every popup without calling OnClose; the children disappear at the end of the
        /// frame.
        /// </summary>
        public void DestroyPopups()
        {
            var wasPaused = IsGamePaused();

            _popups.Clear();
            _flags.Clear();
            UpdatePause(wasPaused);
            _focused = null;

            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Lets every open popup refresh its texts.
        /// </summary>
        private void OnLanguageChanged(string language)
        {
            RemoveDestroyed();

            foreach (var popup in _popups.ToArray())
            {
                popup.OnLanguageChanged();
            }
        }

        private PopupBase Find<T>() where T : PopupBase
        {
            return _popups.Find(p => p.GetType() == typeof(T));
        }

        /// <summary>
        /// A popup without SortOnTop goes below the popups that have it.
        /// </summary>
        private void Insert(PopupBase popup, OpenFlags flags)
        {
            var index = _popups.Count;
            if ((flags & OpenFlags.SortOnTop) == 0)
            {
                while (index > 0 && (_flags[_popups[index - 1]] & OpenFlags.SortOnTop) != 0)
                {
                    index--;
                }
            }

            _popups.Insert(index, popup);
            _flags[popup] = flags;
            popup.transform.SetSiblingIndex(index);
        }

        private void CloseWithoutFocus(PopupBase popup)
        {
            var wasPaused = IsGamePaused();

            _popups.Remove(popup);
            _flags.Remove(popup);
            UpdatePause(wasPaused);

            popup.OnClose();
            Destroy(popup.gameObject);
        }

        private bool IsGamePaused()
        {
            foreach (var flags in _flags.Values)
            {
                if ((flags & OpenFlags.PauseGame) != 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Stops game time when the first PauseGame popup opens and restores it when the last one
        /// closes.
        /// </summary>
        private void UpdatePause(bool wasPaused)
        {
            var paused = IsGamePaused();
            if (paused && !wasPaused)
            {
                _pausedTimeScale = Time.timeScale;
                Time.timeScale = 0f;
            }
            else if (wasPaused && !paused)
            {
                Time.timeScale = _pausedTimeScale;
            }
        }

        /// <summary>
        /// Drops popups whose objects were destroyed by other code.
        /// </summary>
        private void RemoveDestroyed()
        {
            var wasPaused = IsGamePaused();

            for (int i = _popups.Count - 1; i >= 0; i--)
            {
                if (_popups[i] == null)
                {
                    _flags.Remove(_popups[i]);
                    _popups.RemoveAt(i);
                }
            }

            UpdatePause(wasPaused);
        }

        private void UpdateFocus()
        {
            var top = FindTopmostPopup();
            if (top != _focused)
            {
                _focused = top;
                FocusChanged(top);
            }
        }
    }
}
