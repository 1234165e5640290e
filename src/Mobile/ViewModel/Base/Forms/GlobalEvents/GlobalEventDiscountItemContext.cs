/*
 * Turns a static discount into a row of the global events list. Set reads the discount from the
 * params and works out its state before calling the base Set, so any override the base Set reaches
 * finds _discount and DiscountState already filled. SetInfo then fills the name, picture, state
 * and type from the event's static discount data. The first type id sets the TypeId shown and also
 * decides which shop a click opens. Subclasses can change the name text and the troops tab.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;
using Assets.Mobile.ViewModel.Base.Helpers;
using System;
namespace Assets.Mobile.ViewModel.Base.Forms.GlobalEvents
{
	/// <summary>
	/// Event list entry for a static discount: before its start it counts down to the start, then
	/// to its end. A click opens the shop where the discount applies.
	/// </summary>
	public class GlobalEventDiscountItemContext : GlobalEventSelectorItemContext
	{
		protected Discount _discount;
		protected GlobalEventState DiscountState;

		public override void Set(UserReadGuard user, GlobalEventSelectorItemContext.Params data)
		{
			// Both fields are set before base.Set, so overrides it calls read this discount and
			// not an earlier one.
			_discount = data.Discount;
			if (_discount != null)
				DiscountState = GlobalEventsHelper.GetDiscountEventState(user, _discount);
			base.Set(user, data);
			if (_discount != null)
				SetInfo();
		}

		protected virtual void SetInfo()
		{
			var data = _discount.Event.GlobalEventStaticDiscountData;
			Name.Set(GetDiscountName(data, DiscountState));
			IconUrl.Set(DiscountState == GlobalEventState.Teaser ? data.UpcomingEventPictureUrl : data.ActiveEventPictureUrl);
			EventStateId.Set((int)DiscountState);
			IsActive.Set(DiscountState == GlobalEventState.Active);
			// Only the first type id is shown; a null or empty list gives 0.
			TypeId.Set(data.TypeIds != null && data.TypeIds.Count > 0 ? data.TypeIds[0] : 0);
		}

		protected virtual string GetDiscountName(GlobalEventStaticDiscountData discountStaticData, GlobalEventState state)
		{
			// A teaser shows the upcoming text; every other state shows the active text.
			return state == GlobalEventState.Teaser ? discountStaticData.UpcomingEventText : discountStaticData.ActiveEventText;
		}

		/// <summary>
		/// The troops tab a black market discount opens.
		/// </summary>
		protected virtual Categories GetBlackMarketTroopsCategory()
		{
			return Categories.AttackingTroops;
		}

		protected override long? GetEventId(GlobalEventSelectorItemContext.Params data)
		{
			// Null when the params carry no discount.
			return data.Discount != null ? data.Discount.Event.Id : (long?)null;
		}

		/// <summary>
		/// A teaser counts down to the start, an active discount to its end.
		/// </summary>
		protected override DateTime? GetExpirationTime(UserReadGuard user)
		{
			if (_discount == null)
				return null;
			// A teaser counts down to StartTime; any other state counts down to ExpirationTime.
			return DiscountState == GlobalEventState.Teaser ? _discount.StartTime : _discount.ExpirationTime;
		}

		protected override string GetDurationTitle(UserReadGuard user)
		{
			string duration = (string)this.Duration ?? string.Empty;
			// The deadline title shows only while Duration holds text, so an empty countdown gives
			// an empty title.
			return !string.IsNullOrEmpty(duration) ? TournamentHelper.GetTimeDeadlineText(false) : string.Empty;
		}

		protected override void ClickListItem()
		{
			// A click does nothing for a teaser or for any state other than Active.
			if (_discount == null || DiscountState != GlobalEventState.Active)
				return;

			var typeIds = _discount.Event.GlobalEventStaticDiscountData.TypeIds;
			// With no type ids the discount counts as a black market one, which falls to the
			// default branch and opens the troops tab.
			var typeId = typeIds != null && typeIds.Count > 0 ? (StaticDiscountTypeId)typeIds[0] : StaticDiscountTypeId.BlackMarket;
			switch (typeId)
			{
				case StaticDiscountTypeId.Resurrection:
					AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(Categories.Hospital));
					break;
				case StaticDiscountTypeId.Boosters:
					AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(Categories.Boosts));
					break;
				case StaticDiscountTypeId.Gems:
					AppViewModel.Forms.Open(FormType.GemsForm);
					break;
				default:
					// BlackMarket, and any type not listed above, opens the troops tab that
					// GetBlackMarketTroopsCategory returns.
					AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(GetBlackMarketTroopsCategory()));
					break;
			}
		}
	}
}
