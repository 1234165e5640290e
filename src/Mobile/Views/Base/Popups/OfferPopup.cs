/*
 * Popup view bound to OfferPopupContext that reports PopupType.OfferPopup as its key and overrides
 * IsModal to return true.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups;

    public class OfferPopup : Popup<OfferPopupContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.OfferPopup;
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
