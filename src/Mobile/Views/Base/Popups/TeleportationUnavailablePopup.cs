/*
 * Popup view bound to TeleportationUnavailablePopupContext that reports
 * PopupType.TeleportationUnavailablePopup as its key, with no added behaviour.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups;

    public class TeleportationUnavailablePopup : Popup<TeleportationUnavailablePopupContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.TeleportationUnavailablePopup;
            }
        }
    }
}
