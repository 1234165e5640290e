/*
 * Links a UUICustomSlider to a numeric value held as a 0 to 1 fraction of the range from Min to
 * Max. SetValue maps the fraction onto the slider range, and GetValue maps the slider's position
 * back. With IsLockable set, a range whose Max is 1 or less locks the slider and makes it
 * non-interactive.
 */
using System;
using Assets.Core.Views.Base.Common.Bindings.Geometry;
using Assets.Core.Views.UnityUI.Extensions.UI;
using UnityEngine;

namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    public class UUISliderBinding : PollingCustomBoundsNumericBinding
    {
        public bool IsLockable;
        public UUICustomSlider UiSliderReceiver;

        private bool _isLocked;
        public int ExtraSteps;

        protected override double GetValue()
        {
            if (IsLockable && StopValue >= 0)
            {
                // The lock is re-evaluated on each read while StopValue is 0 or more. Max of 0 or
                // below, or Max equal to 1, locks the slider.
                _isLocked = Max <= 0 || Math.Abs(Max - 1) < double.Epsilon;
                UiSliderReceiver.interactable = !_isLocked;
            }
			
            if (_isLocked && Math.Abs(StopValue) >= 0)
            {
                return Max;
            }

            // With Min 0 and Max 10, a slider value of 5 gives 0.5.
            return UiSliderReceiver != null ? (UiSliderReceiver.value - Min) / (Max - Min) : 0;
        }
		
        protected override void SetValue(double val)
        {
            if (UiSliderReceiver == null)
            {
                return;
            }
			
            // A stop value is passed to the slider only when it is above 1 and Max is positive.
            // Otherwise 0 is passed.
            if (StopValue > 1 && Max > 0)
            {
                UiSliderReceiver.SetStopValue(StopValue);
            }
            else
            {
                UiSliderReceiver.SetStopValue(0);
            }

            var position = Max - Min;
            UiSliderReceiver.minValue = (float) Min;
            UiSliderReceiver.maxValue = (float) Max;
            // This is the inverse of GetValue. With Min 0 and Max 10, a fraction of 0.5 sets the
            // slider to 5.
            UiSliderReceiver.value = (float) (val*(position) + Min);
        }
    }
}
