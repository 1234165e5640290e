/*
 * Declares a popup bound to MilitaryIntroductionClanContext whose Type property always reports
 * PopupType.IntroductionClanPopup to callers.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Popups;

namespace Assets.Mobile.Views.Military.Popups {
    public class MilitaryIntroductionClanPopup : Popup<MilitaryIntroductionClanContext> {
        public override PopupType Type { get { return PopupType.IntroductionClanPopup; } }
    }
}
