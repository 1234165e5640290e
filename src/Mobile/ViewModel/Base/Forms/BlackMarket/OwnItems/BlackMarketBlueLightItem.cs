using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.OwnItems
{
	/// <summary>
	/// Row for an owned blue light bonus pack; using it gives the pack's bonus.
	/// </summary>
	public class BlackMarketBlueLightItem : BlackMarketItemBaseContext
	{
		protected override void Refresh(UserReadGuard user)
		{
			Name.Set(BaseItem.Name);
			SetAmount(Count);
			StorageUseButtonVisibility.Set(Count > 0);
		}

		protected override void UseItem()
		{
			new ActivateBlackMarketItemCmd(ItemId).IfOk(MarkAsDirty).Execute();
		}
	}
}
