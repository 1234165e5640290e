using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.ForArmy
{
	/// <summary>
	/// Shop row for an auto-hide item, which moves the troops into the bunker when the sector is
	/// attacked. A flavour may refuse the use in TryGetAlert.
	/// </summary>
	public class BlackMarketAutoHideItemContext : BlackMarketItemBaseContext
	{
		public readonly IntProperty IconIndex = new IntProperty();

		protected override void Refresh(UserReadGuard user)
		{
			Name.Set(BaseItem.Name);
			IconIndex.Set(TrophyHelper.GetAutoMoveTroopsBunkerIconId((BlackMarketItemId)BaseItem.Id));
			SetAmount(Count);
			StorageUseButtonVisibility.Set(Count > 0);
		}

		/// <summary>
		/// Whether the item may be used now.
		/// </summary>
		protected virtual bool TryGetAlert(UserReadGuard user)
		{
			return true;
		}

		protected override void BuyItem()
		{
			OpenBuyingConfirmationPopup(() => new BuyBlackMarketItemCmd(BaseItem.Id).IfStarting(MarkAsDirty).Execute());
		}

		protected override void BuyAndUseItem()
		{
			using (var user = AppModel.ReadUser())
			{
				if (!TryGetAlert(user))
				{
					return;
				}
			}
			OpenBuyingConfirmationPopup(() => new BuyBlackMarketItemCmd(BaseItem.Id, true).IfStarting(MarkAsDirty).Execute());
		}

		protected override void UseItem()
		{
			using (var user = AppModel.ReadUser())
			{
				if (!TryGetAlert(user))
				{
					return;
				}
			}
			new ActivateBlackMarketItemCmd(ItemId).IfOk(MarkAsDirty).Execute();
		}
	}
}
