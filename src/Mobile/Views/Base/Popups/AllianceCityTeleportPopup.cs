/*
 * Popup view over AllianceCityTeleportPopupContext; it only reports
 * PopupType.AllianceCityTeleportPopup and inherits the rest from Popup.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    using ViewModel = Assets.Core.ViewModel;

    public class AllianceCityTeleportPopup : Popup<AllianceCityTeleportPopupContext>
    {
        public override ViewModel.PopupType Type { get { return ViewModel.PopupType.AllianceCityTeleportPopup; } }
    }
}
