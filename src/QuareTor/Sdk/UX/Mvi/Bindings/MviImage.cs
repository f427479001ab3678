/*
 * Shows a bound Sprite on the sibling Image and hides the Image on null, unless
 * PreserveDefaultSprite keeps the sprite captured at initialization as the fallback for null.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 1591
namespace QuareTor.Sdk.UX.Mvi.Bindings
{
    [RequireComponent(typeof(Image))]
    public class MviImage : MviBindingBase
    {
        private Image image;
        
        public bool PreserveDefaultSprite;
        private Sprite _preservedSprite;

        protected override void InitializeBinding()
        {
            image = GetComponent<Image>();

            if (PreserveDefaultSprite)
            {
                // The sprite present when Initialize runs becomes the fallback for null values.
                _preservedSprite = image.sprite;
            }
        }
        
        public override void BindValue(object item)
        {
            ChangeValue(null, item);
        }

        protected override void Changed(object oldValue, object newValue)
        {
            if (image != null)
            {
                if (newValue == null && PreserveDefaultSprite)
                {
                    image.sprite = _preservedSprite;
                }
                else
                {
                    image.enabled = newValue != null;
                    // A non-Sprite value throws on this cast after enabled has already been set;
                    // ChangeValue catches and logs it.
                    image.sprite = (Sprite) newValue;
                }
            }
        }
    }
}
#pragma warning restore 1591
