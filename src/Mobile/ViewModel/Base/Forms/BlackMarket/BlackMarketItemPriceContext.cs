/*
 * Holds the bindable price of a black market item: one resource type, its rounded amount, an
 * optional old price and a discount flag. Nothing is shown for owned items or null prices.
 */
using System;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket
{
	public class BlackMarketItemPriceContext : SimpleContext
	{
		public readonly IntProperty ResourceType = new IntProperty();
		public readonly IntProperty Price = new IntProperty();
		public readonly IntProperty OldPrice = new IntProperty();
		public readonly BoolProperty HasDiscount = new BoolProperty();
		public readonly BoolProperty ShowPrice = new BoolProperty();

		/// <summary>
		/// On a null price the method returns after hiding the price, so ResourceType and Price
		/// keep their previous values.
		/// </summary>
		public void Set(Resources resources, bool isOwn)
		{
			ShowPrice.Set(resources != null && !isOwn);
			if (resources == null)
			{
				return;
			}
			ResourceType.Set((int)resources.ToResourcesType());

			SetValue(resources, Price);
		}

		public void Set(Resources price, bool isOwn, Resources oldRPice)
		{
			Set(price, isOwn);
			SetOldPrice(oldRPice);
		}

		public void SetOldPrice(Resources oldPrice)
		{
			SetValue(oldPrice, OldPrice);
		}

		/// <summary>
		/// The amount is read for the resource type of the current price, so an old price is shown
		/// in that same currency. Values are rounded away from zero; for example, 12.5 becomes 13.
		/// </summary>
		private void SetValue(Resources resources, Property<int> property)
		{
			if (!ShowPrice)
			{
				return;
			}
			double value = resources.FromType((ResourceTypeId)ResourceType.Value);
			property.Set((int)Math.Round(value, MidpointRounding.AwayFromZero));
		}
	}
}
