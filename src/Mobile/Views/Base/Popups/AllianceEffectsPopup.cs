/*
 * Popup view over AllianceEffectsPopupContext; it only reports PopupType.AllianceEffectsPopup and
 * inherits the rest from Popup.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    using ViewModel = Assets.Core.ViewModel;

    public class AllianceEffectsPopup : Popup<AllianceEffectsPopupContext>
    {
        public override ViewModel.PopupType Type { get { return ViewModel.PopupType.AllianceEffectsPopup; } }
    }
}
