using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups {
    public class WisdomPopup : Popup<WisdomPopupContext> {
        public override PopupType Type {
            get { return PopupType.WisdomPopup; }
        }
    }
}
