/*
 * Popup view bound to PurchaseAllianceTechnologyPointsContext that reports
 * PopupType.PurchaseAllianceTechnologyPointsPopup as its key, with no added behaviour.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups;

    public class PurchaseAllianceTechnologyPointsPopup : Popup<PurchaseAllianceTechnologyPointsContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.PurchaseAllianceTechnologyPointsPopup;
            }
        }
    }
}
