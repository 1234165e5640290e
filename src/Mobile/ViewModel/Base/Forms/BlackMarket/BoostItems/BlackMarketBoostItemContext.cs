/*
 * A black market row for buying boosts. Refresh picks the text and icon from whichever boost data
 * the item carries, construction or troop sending first, then tower upgrade. The storage use
 * button stays hidden here.
 */
using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.BoostItems
{
	/// <summary>
	/// Shop row for a boost: construction time, troop sending or tower upgrade. Boosts are only
	/// bought here; the boost form of a building, unit or tower spends them.
	/// </summary>
	public class BlackMarketBoostItemContext : BlackMarketItemBaseContext
	{
		public readonly StringProperty AccelerationValue = new StringProperty();
		public readonly IntProperty AccelerationIconId = new IntProperty();

		/// <summary>
		/// Example for a tower boost: coefficient 0.25 shows as "25%". A non-coefficient 3600 is
		/// read as seconds and shown as a full time string. An item with neither kind of data shows
		/// only its name and amount.
		/// </summary>
		protected override void Refresh(UserReadGuard user)
		{
			Name.Set(BaseItem.Name);
			if (BaseItem.BoostData != null)
			{
				var sendingValues = BlackMarketItemHelper.GetSendingTroopsBoostValues(BaseItem);
				AccelerationValue.Set(sendingValues == null
					? BlackMarketItemHelper.GetConstructionTimeAcceleration(BaseItem)
					: sendingValues.BoostExplanation);
				AccelerationIconId.Set(BoostsHelper.GetAccelerationBoostIconId(BaseItem));
			}
			else if (BaseItem.BoostTowerUpgradeData != null)
			{
				var boost = BaseItem.BoostTowerUpgradeData;
				AccelerationValue.Set(boost.IsCoefficient
					? string.Format("{0}%", (int)(boost.BoostValue * 100))
					: TimeSpan.FromSeconds((int)boost.BoostValue).GetDateTimeString(DateFormatModes.Full));
				AccelerationIconId.Set(BoostsHelper.GetTowerBoostIconId(BaseItem));
			}
			SetAmount(Count);
			StorageUseButtonVisibility.Set(false);
		}

		/// <summary>
		/// MarkAsDirty runs as the purchase starts, so the row refreshes its count.
		/// </summary>
		protected override void BuyItem()
		{
			OpenBuyingConfirmationPopup(() => new BuyBlackMarketItemCmd(BaseItem.Id).IfStarting(MarkAsDirty).Execute());
		}
	}
}
