using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.Teleport
{
	/// <summary>
	/// Shop row for a sector teleport. Using it opens the map to pick the new place; the teleport
	/// there spends the item.
	/// </summary>
	public class BlackMarketTeleportItemContext : BlackMarketItemBaseContext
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
			OpenBuyingConfirmationPopup(() => new BuyBlackMarketItemCmd(BaseItem.Id).IfOk(UseItem).Execute());
		}

		protected override void UseItem()
		{
			AppViewModel.Forms.Close();
			AppViewModel<MainSceneManager>.Impl.OpenMapWithTeleport();
		}
	}
}
