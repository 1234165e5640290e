/*
 * Popup view bound to ServerSwitchingPopupContext that reports PopupType.ServerSwitchingPopup as
 * its key, with no added behaviour.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups;

    public class ServerSwitchingPopup : Popup<ServerSwitchingPopupContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.ServerSwitchingPopup;
            }
        }
    }
}
