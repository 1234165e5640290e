/*
 * Shows the purchase-successful alert whenever payments report validated purchases, but only while
 * this context is enabled: OnEnabled subscribes the alert handler and OnDisabled removes that same
 * method group.
 */
using Assets.Core.Model;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.ViewModel.Base.Forms.Bank;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene
{
    public class PurchasesProcessingContext : SimpleContext
    {
        public PurchasesProcessingContext()
        {
        }

        protected override void OnEnabled()
        {
            AppModel.Payments.OnPurchasesValidated.Subscribe(OfferPacksHelper.OpenPurchaseSuccessfulAlert);
        }

        protected override void OnDisabled()
        {
            AppModel.Payments.OnPurchasesValidated.Unsubscribe(OfferPacksHelper.OpenPurchaseSuccessfulAlert);
        }
    }
}
