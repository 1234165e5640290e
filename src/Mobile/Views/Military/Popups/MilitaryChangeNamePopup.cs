/*
 * Declares a popup bound to MilitaryChangeNamePopupContext whose Type property always reports
 * PopupType.ChangeNamePopup.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Popups;

namespace Assets.Mobile.Views.Military.Popups {
    public class MilitaryChangeNamePopup : Popup<MilitaryChangeNamePopupContext> {
        public override PopupType Type { get { return PopupType.ChangeNamePopup; } }
    }
}
