/*
 * Lines up a highlight rectangle with a given UI RectTransform, for example to frame a target
 * element.
 */
using UnityEngine;

namespace Pegasus.UX.FTUE
{
    public class FTUEHighlight : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _rectTransform;
        

        public void CopyRectProperties(RectTransform reference)
        {
            _rectTransform.anchorMax = reference.anchorMax;
            _rectTransform.anchorMin = reference.anchorMin;
            _rectTransform.pivot = reference.pivot;

            _rectTransform.localScale = reference.localScale;
            _rectTransform.sizeDelta= reference.sizeDelta;
            // World position is set last, after anchors, pivot, scale and size, so the final
            // placement matches the reference regardless of those earlier changes.
            _rectTransform.position = reference.position;
        }
    }
}
