/*
 * Sets the direction of a UUICustomSlider from a bound boolean. False gives LeftToRight and true
 * gives RightToLeft. The slider is taken from this GameObject at awake if it was not assigned.
 */
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Core.Views.UnityUI.Extensions.UI;
using JetBrains.Annotations;

namespace Assets.Core.Views.UnityUI.Bindings
{
    [UsedImplicitly]
    public class UUISliderDirectionBinding: BooleanBinding
    {
        public UUICustomSlider Slider;


        protected override void OnAwake()
        {
            base.OnAwake();
            if (Slider == null)
            {
                Slider = gameObject.GetComponent<UUICustomSlider>();
            }
        }

        protected override void ApplyNewValue(bool newValue)
        {
            // With no slider found, values are ignored silently rather than throwing.
            if (Slider == null) return;
            Slider.direction = !newValue ? UnityEngine.UI.Slider.Direction.LeftToRight : UnityEngine.UI.Slider.Direction.RightToLeft;
        }
    }
}
