using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.ResourceItems
{
	/// <summary>
	/// Shop row for a resource pack (crystals, uranium, titanite, money, biochips). Using a pack
	/// first checks that the resources fit into storage.
	/// </summary>
	public class BlackMarketResourcesItemsContext : BlackMarketItemBaseContext
	{
		protected override void Refresh(UserReadGuard user)
		{
			Name.Set(BaseItem.Name);
			SetAmount(Count);
			StorageUseButtonVisibility.Set(Count > 0);
		}

		protected override void BuyItem()
		{
			OpenBuyingConfirmationPopup(() => new BuyBlackMarketItemCmd(BaseItem.Id).IfStarting(MarkAsDirty).Execute());
		}

		protected override void BuyAndUseItem()
		{
			OpenBuyingConfirmationPopup(() => new BuyBlackMarketItemCmd(BaseItem.Id, true).IfStarting(MarkAsDirty).Execute());
		}

		/// <summary>
		/// A pack that would overflow storage opens the pack popup first, which uses it on OK.
		/// </summary>
		protected override void UseItem()
		{
			MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
			{
				BuyingItem = BaseItem,
				IsBought = true,
				OnOkCallback = ExecuteUseCommand
			});
		}

		protected void ExecuteUseCommand()
		{
			new ActivateBlackMarketItemCmd(ItemId).IfOk(MarkAsDirty).Execute();
		}
	}
}
