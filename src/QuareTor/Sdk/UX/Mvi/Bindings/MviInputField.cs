/*
 * Sends the text of each finished edit in the sibling InputField to the view model as the Action
 * event; the bound value is not displayed.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 1591
namespace QuareTor.Sdk.UX.Mvi.Bindings
{
    public class MviInputField : MviBindingBase
    {
        public string Action;
        private InputField inputField;

        protected override bool Boundable => true;

        protected override void InitializeBinding()
        {
            // There is no RequireComponent here, so this may be null, and BindValue then attaches
            // no listener.
            inputField = GetComponent<InputField>();
        }
        
        public override void BindValue(object item)
        {
            base.BindValue(item);

            if (inputField != null)
            {
                inputField.onEndEdit.RemoveAllListeners();
                inputField.onEndEdit.AddListener(editedText =>
                {
                    // The edited text, not the binding context, is passed as the event item.
                    ViewModel.Event(Action, editedText, this);                    
                });
            }
        }

        protected override void Changed(object oldValue, object newValue)
        {
        }
    }
}
#pragma warning restore 1591
