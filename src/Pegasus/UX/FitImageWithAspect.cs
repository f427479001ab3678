/*
 * Scales an Image up uniformly so the height-to-width ratio of its sprite's texture and that of
 * its rect are reconciled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.Ux
{
    [RequireComponent(typeof(Image))]
    public class FitImageWithAspect : MonoBehaviour
    {
        void Start()
        {
            var rectTransform = transform as RectTransform;
            var sprite = GetComponent<Image>().sprite;
            // Uses the size of the whole texture rather than the sprite's own rectangle.
            float width = (float)sprite.texture.width;
            float height = (float)sprite.texture.height;
            float spriteRatio = (height / width);
            float aspectRatio = (rectTransform.rect.height / rectTransform.rect.width);

            float ratioRatio = 1;

            // The larger ratio is divided by the smaller, so the scale is never below 1. Example:
            // a 200×100 texture (0.5) in a 100×100 rect (1) gives a scale of 2, and equal ratios
            // give 1.
            if (spriteRatio > aspectRatio)
            {
                ratioRatio = spriteRatio / aspectRatio;
            }
            else
            {
                ratioRatio = aspectRatio / spriteRatio;
            }

            transform.localScale = Vector3.one * ratioRatio;
        }
    }
}
