/*
 * Rotates the border by the given angle, in degrees, about the vertical axis.
 */
using QuareTor.Sdk.UX.Popup;
using UnityEngine;

namespace Pegasus.UX.Popup
{
    public class ScreenBorderDebugPopup : PopupBase
    {
        [SerializeField] private RectTransform _border;

        public void Init(float angle)
        {
            _border.rotation = Quaternion.Euler(0.0f, angle ,0.0f);
        }
    }
}
