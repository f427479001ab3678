/*
 * Sets whether the sibling Button is interactable from a bound boolean.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 1591
namespace QuareTor.Sdk.UX.Mvi.Bindings
{
    [RequireComponent(typeof(Button))]
    public class MviInteractable : MviBindingBase
    {
        private Button button;

        protected override void InitializeBinding()
        {
            button = GetComponent<Button>();
        }
        
        public override void BindValue(object item)
        {
            ChangeValue(null, item);
        }

        protected override void Changed(object oldValue, object newValue)
        {
            if (button != null)
            {
                // A null or non-bool value throws on unboxing and is logged by ChangeValue.
                button.interactable = (bool) newValue;
            }
        }
    }
}
#pragma warning restore 1591
