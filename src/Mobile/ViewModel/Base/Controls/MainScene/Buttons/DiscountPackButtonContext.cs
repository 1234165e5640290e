/*
 * Feeds the shared pack button logic with discount promotions. SetPacksInfo removes packs that
 * share a product, counts what is left, marks whether any is new, and remembers the one that
 * expires soonest. GetClosestTime then reads that offer's end time for the timer. Clicking reads
 * the promotions again and opens the bank on its discounts section if any exist.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.PromotionOffers.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.ViewModel.Base.Forms.Bank;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Buttons
{
	public class DiscountPackButtonContext : PackButtonContext
	{
		UserRef<UserPromotionOffer> _discountPackState;

		protected override void Subscribe (UserReadGuard user)
		{
			base.Subscribe (user);
			Subscriber.Enable (user.Promotions.OnChanged);
		}

		protected override void Refresh (UserReadGuard user)
		{
			base.Refresh (user);
			base.Subscribe (user);
		}

		protected override void SetPacksInfo (UserReadGuard user, ref bool hasNew, ref int count)
		{
			var discounts = user.Promotions.GetDiscountPromotions ();
			
			if (!discounts.IsNullOrEmpty ()) {
				// Counting happens after duplicates are removed, so three offers where two share a
				// product give a count of 2.
				OfferPacksHelper.RemovePacksWithSameProduct (discounts);
				_discountPackState = UserRef.Make (user, GetNearestDiscount(discounts));
				hasNew = discounts.Any (p => p.StateId == PromotionOfferStateId.New);
				count = discounts.Count;
			}
			else {
				// With no discounts, the remembered offer is cleared, so GetClosestTime returns
				// null and no timer shows.
				_discountPackState.Reset ();
			}
		}

		protected override DateTime? GetClosestTime (UserReadGuard user)
		{
			var discount = _discountPackState.Get (user);
			if (discount != null)
				return discount.ValidTillClient;

			return null;
		}


		static UserPromotionOffer GetNearestDiscount (System.Collections.Generic.IEnumerable<UserPromotionOffer> promotions)
		{
			if (promotions == null)
				return null;

			UserPromotionOffer discount = null;

			// Keeps the earliest ValidTillClient. Because the comparison is strict, ties keep the
			// earlier item: offers ending 18:00, 15:00 and 15:00 give the first 15:00 one.
			foreach (var p in promotions) {
				if (discount == null) {
					discount = p;
				} else {
					if (discount.ValidTillClient > p.ValidTillClient)
						discount = p;
				}
			}

			return discount;
		}

		public override void OnClick ()
		{
			var dc = new UserRef<UserPromotionOffer> ();

			using (var user = AppModel.ReadUser ()) {
				var discounts = user.Promotions.GetDiscountPromotions ();
				if (!discounts.IsNullOrEmpty ()) {
					dc.Set (user, discounts.First ());
				}
			}

			// The form opens after the user read is released, and only when at least one discount
			// was found.
			if (!dc.IsNull)
				AppViewModel.Forms.Open (FormType.BankForm, new BankContext.State (scrollTo: BankContext.ScrollToType.Discounts));
		}
	}
}
