/*
 * Behaves like TroopsSliderContext except that each Set resets the minimum, its label and both
 * selector values to zero.
 */
namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class ResettableTroopsSliderContext : TroopsSliderContext
    {
        public override void Set(int maxQuantity)
        {
            base.Set(maxQuantity);
            MinQuantity.Set(0);
            MinQuantityLabel.Set(0);
            InputSelectorValue.Set(0);
            SliderSelectorValue.Set(0f);
        }
    }
}
