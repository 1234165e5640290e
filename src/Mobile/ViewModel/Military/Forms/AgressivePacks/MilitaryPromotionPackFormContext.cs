/*
 * Builds the military variants of the two child contexts a promotion pack form hosts, filling each
 * from the form's current state. Both are set to the detailed view and pass the form's color index
 * through. Each uses the form manager's Close as its expiration callback.
 */
using Assets.Mobile.ViewModel.Base.Forms.Bank;
using Assets.Mobile.ViewModel.Base.Forms.PromotionPacks;
using Assets.Core.ViewModel;
namespace Assets.Mobile.ViewModel.Military.Forms.AgressivePacks {
    public class MilitaryPromotionPackFormContext : Assets.Mobile.ViewModel.Base.Forms.PromotionPacks.PromotionPackFormContext {
        public MilitaryPromotionPackFormContext() {
        }

        protected override DiscountPackContext GetDiscount() {
            MilitaryDiscountPackContext discount = new MilitaryDiscountPackContext();
            DiscountPackContext.DiscountParams discountParams = new DiscountPackContext.DiscountParams();
            discountParams.PromotionOfferRef = CurrentState.PromotionOffer;
            discountParams.IsDetailedView = true;
            // Handing over Close means an expiry of this offer goes to the form manager's Close.
            discountParams.ExpirationCallback = new System.Action(AppViewModel.Forms.Close);
            discountParams.ColorIndex = CurrentState.ColorIndex;
            // Set runs once, after every parameter is filled, because the pack takes them as one
            // object.
            discount.Set(discountParams);

            return discount;
        }

        protected override AggressivePackContext GetAggressivePack() {
            MilitaryAggressivePackContext aggressivePack = new MilitaryAggressivePackContext();
            AggressivePackContext.AggressiveParams aggressiveParams = new AggressivePackContext.AggressiveParams();
            // The aggressive pack is driven by the quest state and discount rather than a
            // promotion offer reference.
            aggressiveParams.State = CurrentState.QuestStateRef;
            aggressiveParams.Discount = CurrentState.Discount;
            aggressiveParams.IsDetailedView = true;
            aggressiveParams.ExpirationCallback = new System.Action(AppViewModel.Forms.Close);
            aggressiveParams.ColorIndex = CurrentState.ColorIndex;
            aggressivePack.Set(aggressiveParams);

            return aggressivePack;
        }
    }
}
