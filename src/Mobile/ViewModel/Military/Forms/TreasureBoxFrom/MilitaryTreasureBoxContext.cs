using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.PromotionOffers.Data;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.Bank;
using Assets.Mobile.ViewModel.Base.Forms.TreasureBox;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Military.Forms.AgressivePacks;

namespace Assets.Mobile.ViewModel.Military.Forms.TreasureBoxFrom
{
    /// <summary>
    /// Treasure box form showing the first discount promotion and a countdown while the box can be
    /// shown.
    /// </summary>
    public class MilitaryTreasureBoxContext : TreasureBoxContext
    {
        protected override AggressivePackContext GetSpecialOfferContext()
        {
            return new MilitaryAggressivePackContext();
        }

        protected override void Initialize(UserReadGuard user)
        {
            DiscountShow.Set(true);
            JustPlayedTheGame.Set(false);
            TitleText.SetLocalizedValue("forms-wheelOfFortune-headerTitle");
        }

        /// <summary>
        /// Left empty on purpose, so base behavior does not run when the form is enabled.
        /// </summary>
        protected override void OnEnabled()
        {
        }

        protected override void Subscribe(UserReadGuard user)
        {
			// Ticks keep the countdown moving, and promotion changes rebuild the discount.
			Subscriber.EnableOnNormalized();
			Subscriber.Enable(user.Promotions.OnChanged);
        }

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			// Closes as soon as the box stops being showable, even between promotion changes.
			if (!GlobalEventsHelper.CheckIfTreasureBoxCanBeShown(user))
			{
                Close();
				return;
			}
			
			var discountTimeOrNull = GlobalEventsHelper.GetTreasureBoxOrGiftDiscountTime(user);
			// With no discount time, the countdown text is emptied rather than left stale.
			SpecialOfferTime.Set(discountTimeOrNull == null ? string.Empty : FormatHelper.GetDateTimeString(discountTimeOrNull.Value, DateFormatModes.ThreeValues, false, false, false, false));
		}
        
		protected override void Refresh(UserReadGuard user)
		{
			if (!GlobalEventsHelper.CheckIfTreasureBoxCanBeShown(user))
            {
                Close();
                return;
            }

            InitTreasureBoxDiscount(user);
		}
        
        protected override void InitTreasureBoxDiscount(UserReadGuard user)
        {
            var discounts = user.Promotions.GetDiscountPromotions();
            // With no discount promotion, the values set earlier are left unchanged.
            if (EnumerableUtility.IsNullOrEmpty(discounts))
                return;

            var discountPromotion = discounts.First();
            DiscountValue = discountPromotion.BonusPercents;
            // Shown as negative: BonusPercents 20 displays as -20.
            DiscountPercent.Set(-DiscountValue);
            // A single use hides the attempts label; with UsageCount 3, the label shows 3.
            DiscountAttemptsShow.Set(discountPromotion.UsageCount > 1);
            if (discountPromotion.UsageCount > 1)
                DiscountAttempts.Set(Localizer.Instance.Localize("form-wheelOfFortune-discountAttempts", discountPromotion.UsageCount));

            SpecialOffer.Set(new AggressivePackContext.Params
                {
                    PromotionOfferRef = UserRef.Make(user, discountPromotion),
                    RefreshContext = true,
                    CreatedAsSpecialOffer = true,
                    ColorIndex = 0
                });
        }
	}
}
