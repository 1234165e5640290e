/*
 * Popup view bound to PurchaseAllianceCashPopupContext that reports
 * PopupType.PurchaseAllianceCashPopup as its key, with no added behaviour.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups;

    public class PurchaseAllianceCashPopup : Popup<PurchaseAllianceCashPopupContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.PurchaseAllianceCashPopup;
            }
        }
    }
}
