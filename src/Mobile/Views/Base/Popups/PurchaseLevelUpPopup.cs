/*
 * Popup view bound to PurchaseLevelUpPopupContext that reports PopupType.PurchaseLevelUpPopup as
 * its key, with no added behaviour.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups;

    public class PurchaseLevelUpPopup : Popup<PurchaseLevelUpPopupContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.PurchaseLevelUpPopup;
            }
        }
    }
}
