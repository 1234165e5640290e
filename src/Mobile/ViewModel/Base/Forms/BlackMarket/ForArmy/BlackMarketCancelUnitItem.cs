using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.ForArmy
{
	/// <summary>
	/// Shop row for a unit recall item. It is only bought here; the panel of a moving unit spends
	/// it when that unit is called back.
	/// </summary>
	public class BlackMarketCancelUnitItem : BlackMarketItemBaseContext
	{
		protected override void Refresh(UserReadGuard user)
		{
			Name.Set(BaseItem.Name);
			SetAmount(Count);
			StorageUseButtonVisibility.Set(false);
		}

		protected override void BuyItem()
		{
			OpenBuyingConfirmationPopup(() => new BuyBlackMarketItemCmd(BaseItem.Id).IfStarting(MarkAsDirty).Execute());
		}
	}
}
