/*
 * Popup view over AllianceAchievementPopupContext; it only reports
 * PopupType.AllianceAchievementPopup and inherits the rest from Popup.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    using ViewModel = Assets.Core.ViewModel;

    public class AllianceAchievementPopup : Popup<AllianceAchievementPopupContext>
    { 
        public override ViewModel.PopupType Type { get { return ViewModel.PopupType.AllianceAchievementPopup; } }
    }
}
