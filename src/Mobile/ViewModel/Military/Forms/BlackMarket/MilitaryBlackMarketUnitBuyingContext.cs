/*
 * Buying panel for black-market troops, which fills prices, quantity limits and the purchase from
 * black-market static data and the user's shop prices. SetPriceData multiplies the user's current
 * price and the static sale price by the rounded slider count. It also passes along the shortfall
 * against the user's raw resources for each. SetSelectionLimits copies the offer's minimum and
 * maximum count. InstantBuyUnits sends the purchase command unless the missing-resources popup
 * takes over.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Mobile.ViewModel.Military.Forms.UnitShop;


namespace Assets.Mobile.ViewModel.Military.Forms.BlackMarket
{
	public class MilitaryBlackMarketUnitBuyingContext : MilitaryUnitBuyingContext
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		protected override void SetPriceData(UserReadGuard user)
		{
			// Math.Round rounds halves to even, so 2.6 gives 3 but 2.5 gives 2.
			var count = (int) Math.Round(SliderSelectorValue.Value);
			var price = user.Shop.GetBlackMarketPrice(CurrentUnitType.Id);
			var gameBlackMarketData = StaticData.Current.BlackMarketData;
			// Single requires exactly one offer with this type id and throws otherwise.
			var salePrice = gameBlackMarketData.TroopTypes
				.Single(type => (int) type.TroopsTypeId == CurrentUnitType.Id);
			// Without a price, both price fields show empty resources and the discount is hidden
			// rather than showing a stale value.
			if (price == null || salePrice == null)
			{
				Log.Error("Price is null");
				InstantBuyPrice.Set(new Resources(), string.Empty);
				CleanInstantBuyPrice.Set(new Resources(), string.Empty);
				DiscountEnabled.Set(false);
				return;
			}

			var val = price * count;
			var cleanVal = salePrice.Price * count;
			// Each total is also compared with the user's raw resources so the view can show what
			// is lacking.
			var missingRes = val.Clone().Substract(user.Resources.Raw);
			var missingCleanRes = cleanVal.Clone().Substract(user.Resources.Raw);
			InstantBuyPrice.Set(val, string.Empty, missingRes);
			CleanInstantBuyPrice.Set(cleanVal, string.Empty, missingCleanRes);
			// A discount is shown only when the static gold price exceeds 1 and the global
			// black-market discount is above zero.
			DiscountEnabled.Set(salePrice.Price.GoldMoney > 1d &&
			                    user.GlobalEvents.StaticDiscounts.BlackMarket.IsGreaterThanZero());
		}

		protected override void SetSelectionLimits(UserReadGuard user)
		{
			if (CurrentUnitType == null) return;
			var type = StaticData.Current.BlackMarketData.TroopTypes
				.FirstOrDefault(t => (int) t.TroopsTypeId == CurrentUnitType.Id);
			// An unknown offer sets both limits to 0 instead of keeping the previous type's range.
			if (type == null)
			{
				Log.Error("type is null");
				MaxUnitQuantity.Set(0);
				MinUnitQuantity.Set(0);
				return;
			}

			MaxUnitQuantity.Set((int) type.MaxCount);
			MinUnitQuantity.Set((int) type.MinCount);
		}

		protected override void InstantBuyUnits()
		{
			var price = InstantBuyPrice.Resources;
			var count = InputSelectorValue.Value;
			// When this returns true, the purchase is not sent.
			if (MiniBankHelper.TryOpenMissingResourcesPopup(price, null, 0, MissingResourcesMode.VariaResourcesInfo))
				return;
			// Marking the context dirty when the command starts, and again on cancel or error,
			// makes the panel refresh in either case.
			new BuyBlackMarketOfferCmd(CurrentUnitType.Id, count)
				.IfCancelledOrError(cmd => MarkAsDirty())
				.IfStarting(cmd => MarkAsDirty())
				.Execute();
		}
	}
}
