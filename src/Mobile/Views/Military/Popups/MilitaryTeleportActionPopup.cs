/*
 * Declares a popup bound to MilitaryTeleportActionPopupContext whose Type property always reports
 * PopupType.TeleportActionPopup to callers.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Popups;

namespace Assets.Mobile.Views.Military.Popups {
    public class MilitaryTeleportActionPopup : Popup<MilitaryTeleportActionPopupContext> {
        public override PopupType Type { get { return PopupType.TeleportActionPopup; } }
    }
}
