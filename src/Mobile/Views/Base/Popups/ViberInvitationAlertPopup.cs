/*
 * Popup view bound to ViberInvitationAlertPopupContext that reports
 * PopupType.ViberInvitationAlertPopup as its key and overrides IsModal to return true.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups;

    public class ViberInvitationAlertPopup : Popup<ViberInvitationAlertPopupContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.ViberInvitationAlertPopup;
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
