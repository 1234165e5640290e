/*
 * Declares a popup bound to MilitaryResourcePackBuyingContext whose Type property always reports
 * PopupType.ResourcePackBuyingPopup to callers.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Popups;

namespace Assets.Mobile.Views.Military.Popups {
    public class MilitaryResourcePackBuyingPopup : Popup<MilitaryResourcePackBuyingContext> {
        public override PopupType Type { get { return PopupType.ResourcePackBuyingPopup; } }
    }
}
