/*
 * Draws a finger graphic that follows the mouse. At start it is sized as a square whose side is
 * the screen height times Size.
 */
using QuareTor.Sdk.UX.Popup;
using UnityEngine;

namespace Pegasus.UX.Popup
{
    public class FingerPopup : PopupBase
    {
        [SerializeField] private RectTransform _finger;
        public float Size;

        // Use this for initialization
        private void Start()
        {
            _finger.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Screen.height * Size);
            _finger.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Screen.height * Size);
        }

        // Update is called once per frame
        private void Update()
        {
            // Runs every frame, copying the screen-space mouse position into the anchored
            // position.
            _finger.anchoredPosition = Input.mousePosition;
        }
    }
}
