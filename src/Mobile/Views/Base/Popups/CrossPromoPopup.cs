/*
 * Popup view bound to CrossPromoPopupContext that reports its type as PopupType.CrossPromoPopup
 * and inherits all other behaviour from Popup.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups;

    public class CrossPromoPopup : Popup<CrossPromoPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.CrossPromoPopup; }
        }
    }
}
