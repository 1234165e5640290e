/*
 * Picks icon indices and a boost mode for acceleration boosts bought on the black market. Item
 * lookups either take the icon from the troop-sending boost settings or turn the item's seconds
 * into a TimeSpan and map fixed durations to indices, throwing on anything unmapped. GetBoostType
 * ranks the user's options and uses HasTimeBoostItems to choose between items and crystals.
 */
using System;
using System.Linq;

using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;

using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
	public static class BoostsHelper
	{
		public static int GetAccelerationBoostIconId(BlackMarketItem item)
		{
            // Throws instead of returning a default index, so callers must pass only items that
            // carry boost data.
            if (item.BoostData == null) {
                throw new Exception("BlackMarkeItem BoostData is null");
            }
			//Если присутствует ускорение отправки войск, используем настройки из него
			if (item.BoostData.SpeedUpCoeficient > 0)
			{
				return BlackMarketItemHelper.GetSendingTroopsBoostValues(item).IconId;
			}

			// Without a speed-up coefficient the icon depends only on duration, e.g. 300 seconds
			// becomes a 5-minute span and maps to index 2.
			var duration = TimeSpan.FromSeconds(item.BoostData.TimeSeconds);

			return GetAccelerationBoostIconId(duration);
		}

		public static bool HasTimeBoostItems(UserReadGuard user) {
            // True when at least one boost item in the catalogue has a positive duration and the
            // user holds one or more of it.
            return BlackMarketItemsProvider.ItemsByType(BlackMarketItemTypeId.BoostItems)
                .Any((item) => { return item.BoostData.TimeSeconds > 0 && user.BlackMarket.GetItemsCount(item.Id) > 0; });
        }

		public static int GetAccelerationBoostIconId(TimeSpan duration)
		{
			// Tests the Minutes, Hours and Days components, not the totals, and the first match
			// wins; e.g. 86400 seconds has zero minutes and hours, so it reaches the Days == 1
			// test and returns 10.
			if (duration.Minutes == 1)
			{
				return 0;
			}
			if (duration.Minutes == 3)
			{
				return 1;
			}
			if (duration.Minutes == 5)
			{
				return 2;
			}
			if (duration.Minutes == 10)
			{
				return 3;
			}
			if (duration.Minutes == 15)
			{
				return 4;
			}
			if (duration.Minutes == 30)
			{
				return 5;
			}
			if (duration.Hours == 1)
			{
				return 6;
			}
			if (duration.Hours == 4)
			{
				return 7;
			}
			if (duration.Hours == 8)
			{
				return 8;
			}
			if (duration.Hours == 12)
			{
				return 9;
			}
			if (duration.Days == 1)
			{
				return 10;
			}
			if (duration.Hours == 15)
			{
				return 11;
			}
			if (duration.Days == 4)
			{
				return 12;
			}
			if (duration.Days == 5)
			{
				return 12;
			}
			if (duration.Days == 7)
			{
				return 12;
			}
			if (duration.Days == 14)
			{
				return 12;
			}
			if (duration.Days == 30)
			{
				return 12;
			}

			throw new Exception("BoostItem unknown construction acceleration boost");

		}

		public static BoostTypes GetBoostType(UserReadGuard user, bool hasFreeBoost, AllianceHelpRequestTypeId? allianceHelpRequestTypeId, bool isAllianceHelpAllowed)
		{
			// Order of priority: a free boost, then an alliance help request if help is allowed, a
			// request type is given and the user may open a new one, then items or crystals.
			if (hasFreeBoost)
			{
				return BoostTypes.FreeBoost;
			}
			if (isAllianceHelpAllowed && allianceHelpRequestTypeId != null)
			{
				if (user.Alliance.Help.CanCreateNewRequest(allianceHelpRequestTypeId.Value))
				{
					return BoostTypes.HelpRequest;
				}
			}
			return HasTimeBoostItems(user) ? BoostTypes.BoostWithItems : BoostTypes.BoostWithCrystals;
		}

		public static int GetTowerBoostIconId(BlackMarketItem item)
		{
            if (item.BoostTowerUpgradeData == null) {
                throw new ArgumentNullException("item.BoostTowerUpgradeData");
            }
			var boostValues = item.BoostTowerUpgradeData;

			// Coefficient boosts get index 0 up to 0.25 and 1 above it; otherwise BoostValue is
			// seconds, e.g. 1200 seconds is 20 minutes and yields 3.
			if (boostValues.IsCoefficient)
			{
				return boostValues.BoostValue <= 0.25 ? 0 : 1;
			}
			var duration = TimeSpan.FromSeconds(boostValues.BoostValue);

			if (duration.TotalMinutes <= 15)
			{
				return 2;
			}
			if (duration.TotalMinutes <= 30)
			{
				return 3;
			}
			return 4;
		}
	}
}
