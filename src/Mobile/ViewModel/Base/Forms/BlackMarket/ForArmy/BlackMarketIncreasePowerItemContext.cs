/*
 * Black market row for power bonus items. Refresh sets the icon from the item id and shows the use
 * button only while some are in stock. Buying, buying with immediate use (the extra true flag) and
 * using from stock each go through their own command.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.ForArmy
{
	/// <summary>
	/// Shop row for an attack or defence power bonus; using it starts the effect.
	/// </summary>
	public class BlackMarketIncreasePowerItemContext : BlackMarketItemBaseContext
	{
		public readonly IntProperty IconIndex = new IntProperty();

		protected override void Refresh(UserReadGuard user)
		{
			Name.Set(BaseItem.Name);
			IconIndex.Set(BlackMarketItemHelper.GetIncreasePowerIconIndex((BlackMarketItemId)BaseItem.Id));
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
		/// Uses an owned item by ItemId. Buying goes by BaseItem.Id instead. The row refreshes only
		/// when activation succeeds.
		/// </summary>
		protected override void UseItem()
		{
			new ActivateBlackMarketItemCmd(ItemId).IfOk(MarkAsDirty).Execute();
		}
	}
}
