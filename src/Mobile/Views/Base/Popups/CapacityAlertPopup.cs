/*
 * Popup view over CapacityAlertPopupContext; it only reports PopupType.CapacityAlertPopup and
 * inherits the rest.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    using ViewModel = Assets.Core.ViewModel;

    public class CapacityAlertPopup : Popup<CapacityAlertPopupContext>
    {
        public override ViewModel.PopupType Type { get { return ViewModel.PopupType.CapacityAlertPopup; } }
    }
}
