using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX
{
    /// <summary>
    /// Image setters that skip unchanged values, in the manner of UXHelpers.GameObjectSetActive,
    /// so the graphic is not dirtied for nothing.
    /// </summary>
    public static class ImageExtensions
    {
        public static void ImageSetSprite(this Image image, Sprite sprite)
        {
            if (image.sprite != sprite)
            {
                image.sprite = sprite;
            }
        }

        public static void ImageSetColor(this Image image, Color color)
        {
            if (image.color != color)
            {
                image.color = color;
            }
        }
    }
}
