/*
 * Popup over MilitaryTeleportationUnavailablePopupContext, internal to its assembly, whose Type
 * always reports PopupType.TeleportationUnavailablePopup.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Popups;

namespace Assets.Mobile.Views.Military.Popups {
    class MilitaryTeleportationUnavailablePopup : Popup<MilitaryTeleportationUnavailablePopupContext> {
        public override PopupType Type { get { return PopupType.TeleportationUnavailablePopup; } }
    }
}
