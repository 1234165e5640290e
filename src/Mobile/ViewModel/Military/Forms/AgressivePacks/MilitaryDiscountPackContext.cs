/*
 * Military discount pack view model. It listens to more user collections than its base, and "show
 * more" opens the full promotion pack form with a back button.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.PromotionPacks;
namespace Assets.Mobile.ViewModel.Military.Forms.AgressivePacks {
    public class MilitaryDiscountPackContext : Assets.Mobile.ViewModel.Base.Forms.Bank.DiscountPackContext {
        public MilitaryDiscountPackContext() {
        }

        protected override void Subscribe(UserReadGuard user) {
            // The base subscriptions stay in place. Change events of destroyers, researchers and
            // workers are enabled on top of them.
            base.Subscribe(user);
            Subscriber.Enable(user.InventoryDestroyers.OnChanged);
            Subscriber.Enable(user.Researchers.OnChanged);
            Subscriber.Enable(user.Workers.OnChanged);
        }

        public override void OnShowMore() {
            FormManager forms = Assets.Core.ViewModel.AppViewModel.Forms;
            // The form gets this pack's offer and color index, so it opens on the same offer in
            // the same color.
            PromotionPackFormContext.State state = new PromotionPackFormContext.State();
            state.PromotionOffer = base.PromotionOfferRef;
            state.ColorIndex = base.ColorIndex;
            state.ShowBackButton = true;
            forms.Open(Assets.Core.ViewModel.FormType.PromotionPackForm, state);
        }
    }
}
