/*
 * One selectable badge in a list. Init sets its id, sprite and click callback; a click hands the
 * item itself back to the owner, and SetSelected only shows or hides the indicator image.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
    public class GuildBadgeItem : MonoBehaviour
    {
        [SerializeField] private Image _image;
        [SerializeField] private Image _indicator;

        private Action<GuildBadgeItem> _cb;
        
        public int Id { get; protected set; }

        public void Init(int id, Sprite sprite, Action<GuildBadgeItem> cb)
        {
            Id = id;
            _image.sprite = sprite;
            _cb = cb;
        }

        public void OnClick()
        {
            // Clicking a badge that has no callback does nothing.
            if (_cb == null) return;
            _cb.Invoke(this);
        }

        public void SetSelected(bool selected)
        {
            _indicator.enabled = selected;
        }
    }
}
