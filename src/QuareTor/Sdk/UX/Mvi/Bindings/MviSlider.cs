using UnityEngine;
using UnityEngine.UI;

namespace QuareTor.Sdk.UX.Mvi.Bindings
{
    /// <summary>
    /// An MVI binding which sets the value of a Slider
    /// </summary>
    public class MviSlider : MviBindingBase
    {
        /// <summary>
        /// The minimum value of the slider
        /// </summary>
        public float MinValue = 0;

        /// <summary>
        /// The maximum value of the slider
        /// </summary>
        public float MaxValue = 1.0f;

        private Slider slider;

        protected override void InitializeBinding()
        {
            slider = GetComponent<Slider>();
        }

        /// <summary>
        /// Called when the observed value is modified - this should update the UI
        /// </summary>
        /// <param name="item"></param>
        public override void BindValue(object item)
        {
            ChangeValue(null, item);
        }

        protected override void Changed(object oldValue, object newValue)
        {
            if (slider != null)
            {
                slider.maxValue = MaxValue;
                slider.minValue = MinValue;
                // A null value puts the slider at MinValue. Any other numeric value
                // is converted to float.
                slider.value = newValue == null ? MinValue : System.Convert.ToSingle(newValue);
            }
        }
    }
}
