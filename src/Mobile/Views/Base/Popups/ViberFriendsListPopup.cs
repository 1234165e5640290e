/*
 * Popup view bound to ViberFriendsListPopupContext; the key it reports is
 * PopupType.ViberFriendsPopup, and it adds no other behaviour.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups;

    public class ViberFriendsListPopup : Popup<ViberFriendsListPopupContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.ViberFriendsPopup;
            }
        }
    }
}
