/*
 * Popup view over BattlegroundResultPopupContext; it only reports
 * PopupType.BattlegroundResultPopup and inherits the rest from Popup.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    using ViewModel = Assets.Core.ViewModel;

    public class BattlegroundResultPopup : Popup<BattlegroundResultPopupContext>
    {
        public override ViewModel.PopupType Type { get { return ViewModel.PopupType.BattlegroundResultPopup; } }
    }
}
