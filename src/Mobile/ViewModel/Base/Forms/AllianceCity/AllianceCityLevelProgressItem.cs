/*
 * Progress item view model that publishes a range value one greater than the number it is given.
 */
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceCity
{
    public class AllianceCityLevelProgressItem : SimpleContext, ISettableContext<int>
    {
        public readonly IntProperty RangeValue = new IntProperty();


        public void Set(int value)
        {
            // Shifts the value up by one: Set(0) publishes 1 and Set(4) publishes 5.
            RangeValue.Set(value + 1);
        }
    }
}
