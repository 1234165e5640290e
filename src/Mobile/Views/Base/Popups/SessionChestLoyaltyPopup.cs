/*
 * Popup view bound to SessionChestLoyaltyContext that reports PopupType.SessionChestLoyaltyPopup
 * as its key and overrides IsModal to return true.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups;

    public class SessionChestLoyaltyPopup : Popup<SessionChestLoyaltyContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.SessionChestLoyaltyPopup;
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
