/*
 * Turns a click on the sibling Button into a view-model event that carries Action and the binding
 * context as it is when the click happens; the bound value itself is never displayed.
 */
using QuareTor.Sdk.Logging;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 1591

namespace QuareTor.Sdk.UX.Mvi.Bindings
{
    [RequireComponent(typeof(Button))]
    public class MviButton : MviBindingBase
    {
        public string Action;
        private Button button;

        protected override bool Boundable => true;

        protected override void InitializeBinding()
        {
            button = GetComponent<Button>();
        }

        public override void BindValue(object item)
        {
            base.BindValue(item);

            Log.Trace(() => $"Assigning click handler for {name}");
            if (button != null)
            {
                // Removing the listeners first stops each rebind from adding another click
                // handler.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() =>
                {
                    Log.Debug(() => $"Click {FieldPath}");
                    ViewModel.Event(Action, BindingContext, this);
                });
            }
        }

        protected override void Changed(object oldValue, object newValue)
        {
        }
    }
}

#pragma warning restore 1591
