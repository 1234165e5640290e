/*
 * A Slider used as a progress bar whose value can be capped by a stop value.
 */
using Assets.Core.Views.Base.Common.UI;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Extensions.UI
{
    public class UUICustomSlider : Slider, IProgressBar
    {
        private int _stopValue;

        public void SetStopValue(double stopValue)
        {
            // Truncated to an int: 75.9 becomes 75, and anything below 1 gives 0, which disables
            // the cap.
            _stopValue = (int)stopValue;
        }

        protected override void Set(float input, bool sendCallback)
        {
            base.Set(input, sendCallback);
            // After the base update, a value above a positive stop is pulled back to the stop
            // through the Slider value setter.
            if (_stopValue > 0 && value > _stopValue)
            {
                value = _stopValue;
            }
        }

        public float Value
        {
            get { return value; }
            set
            {
                this.value = value;
            }
        }
    }
}
