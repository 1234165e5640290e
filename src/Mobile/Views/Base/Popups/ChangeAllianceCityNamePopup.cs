/*
 * Popup view over ChangeAllianceCityNamePopupContext; it only reports
 * PopupType.ChangeAllianceCityNamePopup and inherits the rest from Popup.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    using ViewModel = Assets.Core.ViewModel;

    public class ChangeAllianceCityNamePopup : Popup<ChangeAllianceCityNamePopupContext>
    {
        public override ViewModel.PopupType Type { get { return ViewModel.PopupType.ChangeAllianceCityNamePopup; } }
    }
}
