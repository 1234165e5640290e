using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.OwnItems
{
	/// <summary>
	/// Row for a chest (an obelisk mission chest or an inventory chest); using it opens the chest.
	/// The list that made the row learns of the change through its callback.
	/// </summary>
	public class BlackMarketChestItemContext : BlackMarketItemBaseContext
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

		protected override void UseItem()
		{
			new ActivateBlackMarketItemCmd(ItemId).IfOk(OnOpened).Execute();
		}

		private void OnOpened()
		{
			MarkAsDirty();
			if (OnStateChanged != null)
			{
				OnStateChanged();
			}
		}
	}
}
