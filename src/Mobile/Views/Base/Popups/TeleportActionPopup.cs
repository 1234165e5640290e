/*
 * Popup view bound to TeleportActionPopupContext that reports PopupType.TeleportActionPopup as its
 * key, with no added behaviour.
 */
namespace Assets.Mobile.Views.Base.Popups
{
	using Assets.Core.ViewModel;
	using Assets.Core.Views.Base.Common;
	using Assets.Mobile.ViewModel.Base.Popups;

    public class TeleportActionPopup : Popup<TeleportActionPopupContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.TeleportActionPopup;
            }
        }
    }
}
