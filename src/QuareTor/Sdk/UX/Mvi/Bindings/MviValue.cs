/*
 * Shows a bound value on whichever InputField, Toggle, Text, TextMeshPro label or
 * AspectRatioFitter shares its object, and writes user edits back. InitializeBinding caches those
 * components once, so components added later are not seen. Changed turns the value into one string
 * and applies it to every cached component.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuareTor.Sdk.UX.Mvi.Bindings
{
    /// <summary>
    /// An MVI binding which connects a text field to a value, setting the .Text property as appropriate
    /// </summary>
    public class MviValue : MviBindingBase
    {
        /// <summary>
        /// Holds the last value passed to Changed, before it is turned into a string.
        /// </summary>
        [HideInInspector]
        public object CurrentValue;

        private InputField field;
        private Toggle toggle;
        private Text text;
        private TextMeshProUGUI tmField;
        private AspectRatioFitter aspectRatioFitter;

        protected override void InitializeBinding()
        {
            field = GetComponent<InputField>();
            toggle = GetComponent<Toggle>();
            text = GetComponent<Text>();
            tmField = GetComponent<TextMeshProUGUI>();
            aspectRatioFitter = GetComponent<AspectRatioFitter>();
        }

        public override void BindValue(object item)
        {
            ChangeValue(null, item);

            if (field != null)
            {
                // Clearing first keeps repeated BindValue calls from stacking one more write-back
                // listener each time.
                field.onValueChanged.RemoveAllListeners();
                // Sends the field's current text to the view model under this binding's path.
                field.onValueChanged.AddListener(s => ViewModel.ChangeValue(FieldPath, field.text));
            }

            if (toggle != null)
            {
                toggle.onValueChanged.RemoveAllListeners();
                toggle.onValueChanged.AddListener(s => ViewModel.ChangeValue(FieldPath, toggle.isOn));
            }
        }

        protected override void Changed(object oldValue, object newValue)
        {
            CurrentValue = newValue;

            string s = newValue == null ? String.Empty : newValue.ToString();

            if (text != null)
            {
                text.text = s;
            }

            if (field != null)
            {
                field.text = s;
            }

            if (toggle != null)
            {
                // Convert.ToBoolean accepts only "True" or "False" in any case. Null becomes an
                // empty string, which is treated as off.
                toggle.isOn = !String.IsNullOrEmpty(s) && Convert.ToBoolean(s);
            }

            if (tmField != null)
            {
                tmField.text = s;
            }

            if (aspectRatioFitter != null)
            {
                float v = 1;
                // TryParse sets v to 0 on failure, so the else branch is what restores 1; for
                // example "1.5" gives 1.5 and "wide" gives 1.
                if (float.TryParse(s, out v))
                {
                    aspectRatioFitter.aspectRatio = v;
                }
                else
                {
                    aspectRatioFitter.aspectRatio = 1;
                }
            }
        }
    }
}
