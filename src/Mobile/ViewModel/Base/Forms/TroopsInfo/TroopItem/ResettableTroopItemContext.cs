/*
 * Troop item context built around a ResettableSelectableTroopItem.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.TroopsInfo.TroopItem
{
	public class ResettableTroopItemContext : TroopItemContext
	{
		public ResettableTroopItemContext() : base(new ResettableSelectableTroopItem())
		{}
	}
}
