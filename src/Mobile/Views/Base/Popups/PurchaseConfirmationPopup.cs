/*
 * Popup view that closes on a timer, bound to MiniBankPurchaseConfirmationContext, keyed as
 * PopupType.PurchaseConfirmationPopup, and made modal by overriding IsModal to return true.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups;

    public class PurchaseConfirmationPopup : CloseByTimerPopup<MiniBankPurchaseConfirmationContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.PurchaseConfirmationPopup;
            }
        }

        public override bool IsModal
        {
            get
            {
                return true;
            }
        }
    }
}
