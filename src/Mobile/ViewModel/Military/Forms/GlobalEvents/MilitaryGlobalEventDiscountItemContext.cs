/*
 * Discount list item that adds a DiscountValue text, picks its display name by event state, and
 * points to the infantry troops black market category.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.GlobalEvents;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Military.Forms.GlobalEvents
{
	public class MilitaryGlobalEventDiscountItemContext : GlobalEventDiscountItemContext
	{
		public readonly StringProperty DiscountValue = new StringProperty();

		protected override void SetInfo()
		{
			base.SetInfo();
			// The value comes from the event's static discount data.
			DiscountValue.Set(_discount.Event.GlobalEventStaticDiscountData.DiscountValue);
		}

		protected override string GetDiscountName(GlobalEventStaticDiscountData discountStaticData, GlobalEventState state)
		{
			// Teaser shows the upcoming text and Active shows the active text. Any other state
			// yields an empty name.
			switch (state)
			{
				case GlobalEventState.Teaser: return discountStaticData.UpcomingEventText;
				case GlobalEventState.Active: return discountStaticData.ActiveEventText;
				default: return string.Empty;
			}
		}

		protected override Categories GetBlackMarketTroopsCategory()
		{
			return Categories.InfantryTroops;
		}
	}
}
