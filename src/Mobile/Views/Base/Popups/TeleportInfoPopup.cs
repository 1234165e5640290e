/*
 * Popup view bound to TeleportInfoPopupContext that reports PopupType.TeleportInfoPopup as its
 * key, with no added behaviour.
 */
namespace Assets.Mobile.Views.Base.Popups
{
	using Assets.Core.ViewModel;
	using Assets.Core.Views.Base.Common;
	using Assets.Mobile.ViewModel.Base.Popups;

    public class TeleportInfoPopup : Popup<TeleportInfoPopupContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.TeleportInfoPopup;
            }
        }
    }
}
