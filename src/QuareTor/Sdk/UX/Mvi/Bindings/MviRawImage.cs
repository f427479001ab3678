/*
 * Shows a bound Texture on the sibling RawImage and hides the RawImage when the value is null.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 1591
namespace QuareTor.Sdk.UX.Mvi.Bindings
{
    [RequireComponent(typeof(RawImage))]
    public class MviRawImage : MviBindingBase
    {
        private RawImage image;

        protected override void InitializeBinding()
        {
            image = GetComponent<RawImage>();
        }
        
        public override void BindValue(object item)
        {
            ChangeValue(null, item);
        }

        protected override void Changed(object oldValue, object newValue)
        {
            if (image != null)
            {
                image.enabled = newValue != null;
                // A non-Texture value throws here after enabled has been set; ChangeValue catches
                // and logs it.
                image.texture = (Texture) newValue;
            }
        }
    }
}
#pragma warning restore 1591
