using Assets.Core.Views.Base.Common.Bindings.Geometry;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI
{
    /// <summary>
    /// Two-way binding of a number between Min and Max to the UISlider on this object.
    /// </summary>
    [RequireComponent(typeof(UISlider))]
    public class NguiSliderBinding : PollingCustomBoundsNumericBinding
    {
        private UISlider _slider;

        private UISlider Slider
        {
            get { return _slider ?? (_slider = GetComponent<UISlider>()); }
        }

        /// <summary>
        /// Moves the slider to value; the bound number follows on the next frame.
        /// </summary>
        public void SetNewValue(int value)
        {
            SetValue(value);
        }

        protected override double GetValue()
        {
            return Slider != null ? Min + Slider.value * (Max - Min) : 0;
        }

        protected override void SetValue(double val)
        {
            if (Slider == null)
            {
                return;
            }

            var range = Max - Min;
            Slider.value = range > 0 ? (float) ((val - Min) / range) : 0f;
        }
    }
}
