/*
 * Decides whether the bank form should open on its discounts section when the main scene starts.
 * The constructor fixes a suppress flag once, and TryOpenForm checks sign-in, quest and offer
 * state, returning true only when it opened the form.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.PromotionOffers.Data;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.Bank;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.AutoOpenQueries
{
	public class AutoOpenDiscountOfferQuery : AutoOpenFormQuery
	{
		private readonly bool _notShow = false;

		public AutoOpenDiscountOfferQuery ():
			base (FormType.BankForm)
		{
			using (var user = AppModel.ReadUserOrUseCurrent ()) {
				// The flag is set only if this setting is on and a global message is already
				// showing; it does not change afterwards.
				if (AppModel.Settings.Features.GlobalMessageShowMode.DisablePromoIfMessageExist) {
					_notShow = user.Messages.GetShowingMessage () != null;
				}
			}
		}

		protected override bool TryOpenForm (UserReadGuard user)
		{
			if (_notShow)
				return false;

			// Skip when no previous sign-in time is recorded, or when the intro quests are open
			// but the fluent quests are not.
			if (!user.Stats.LastSignInTimePrev.HasValue || (QuestsHelper.CheckOpenedIntroQuests (user) && !QuestsHelper.CheckOpenedFluentQuestQuests (user)))
				return false;

			var discountOffers = user.Promotions.GetDiscountPromotions ();
			if (discountOffers.IsNullOrEmpty ())
				return false;

			UserPromotionOffer offerToShow = null;
			// A new offer always triggers the form; an already seen offer triggers it only on the
			// first sign-in of the day.
			var showntOffer = discountOffers.FirstOrDefault (p => p.StateId == PromotionOfferStateId.New);
			if (showntOffer != null)
				offerToShow = showntOffer;
			else if (user.Stats.IsFirstSignInToday)
				offerToShow = discountOffers.FirstOrDefault ();

			if (offerToShow != null) {
				AppViewModel.Forms.Open (Type, new BankContext.State (scrollTo: BankContext.ScrollToType.Discounts));
				return true;
			}

			return false;
		}
	}
}
