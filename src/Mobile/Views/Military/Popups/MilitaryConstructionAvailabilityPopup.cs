/*
 * Declares a popup bound to MilitaryConstructionAvailabilityContext whose Type property always
 * reports PopupType.ConstructionAvailabilityPopup to callers.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Popups;

namespace Assets.Mobile.Views.Military.Popups {
    public class MilitaryConstructionAvailabilityPopup : Popup<MilitaryConstructionAvailabilityContext> {
        public override PopupType Type { get { return PopupType.ConstructionAvailabilityPopup; } }
    }
}
