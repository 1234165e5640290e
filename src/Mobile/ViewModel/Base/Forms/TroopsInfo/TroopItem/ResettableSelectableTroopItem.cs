/*
 * Selectable troop item whose slider is a ResettableTroopsSliderContext instead of the default.
 */
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopItem
{
	public class ResettableSelectableTroopItem : SelectableTroopItem
	{
		public ResettableSelectableTroopItem() : base(new ResettableTroopsSliderContext())
		{}
	}
}
