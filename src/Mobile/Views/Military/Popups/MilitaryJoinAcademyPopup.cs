/*
 * Popup over MilitaryJoinAcademyPopupContext that reports PopupType.JoinAcademyPopup and overrides
 * IsModal to always return true.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Popups;

namespace Assets.Mobile.Views.Military.Popups {
    public class MilitaryJoinAcademyPopup : Popup<MilitaryJoinAcademyPopupContext> {
        public override PopupType Type { get { return PopupType.JoinAcademyPopup; } }
        public override bool IsModal { get { return true; } }
    }
}
