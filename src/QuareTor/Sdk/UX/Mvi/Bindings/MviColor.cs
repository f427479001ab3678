/*
 * Sets the colour of the sibling Graphic from the bound value.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 1591

namespace QuareTor.Sdk.UX.Mvi.Bindings
{
    [RequireComponent(typeof(Graphic))]
    public class MviColor : MviBindingBase
    {
        private Graphic graphic;

        protected override void InitializeBinding()
        {
            graphic = GetComponent<Graphic>();
        }

        public override void BindValue(object item)
        {
            // For query-only bindings, BindFromParent calls BindValue but not ChangeValue, so this
            // call is what applies the value.
            ChangeValue(null, item);
        }
        
        protected override void Changed(object oldValue, object newValue)
        {
            if (graphic != null)
            {
                // A null or non-Color value throws on unboxing; ChangeValue catches and logs it.
                graphic.color = (Color)newValue;
            }
        }
    }
}
#pragma warning restore 1591
