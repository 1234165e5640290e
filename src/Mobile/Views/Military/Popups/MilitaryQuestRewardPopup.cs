/*
 * Declares a popup bound to MilitaryQuestRewardPopupContext whose Type property always reports
 * PopupType.QuestRewardPopup.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Popups;

namespace Assets.Mobile.Views.Military.Popups {
    public class MilitaryQuestRewardPopup : Popup<MilitaryQuestRewardPopupContext> {
        public override PopupType Type { get { return PopupType.QuestRewardPopup; } }
    }
}
