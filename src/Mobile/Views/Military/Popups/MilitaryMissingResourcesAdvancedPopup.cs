/*
 * Popup reporting MissingResourcesAdvancedPopup, built on CloseByTimerPopup over the mini-bank
 * missing-resources context, and internal to its assembly.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Popups;

namespace Assets.Mobile.Views.Military.Popups {
    class MilitaryMissingResourcesAdvancedPopup : CloseByTimerPopup<MilitaryMiniBankMissingResourcesContext> {
        public override PopupType Type { get { return PopupType.MissingResourcesAdvancedPopup; } }
    }
}
