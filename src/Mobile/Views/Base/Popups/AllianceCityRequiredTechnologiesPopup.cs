/*
 * Popup view over AllianceCityRequiredTechnologiesPopupContext; it only reports
 * PopupType.AllianceCityRequiredTechnologiesPopup and inherits every other behaviour from the
 * Popup base.
 */
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.Views.Base.Popups
{
    using ViewModel = Assets.Core.ViewModel;

    public class AllianceCityRequiredTechnologiesPopup : Popup<AllianceCityRequiredTechnologiesPopupContext>
    {
        public override ViewModel.PopupType Type
        {
            get { return ViewModel.PopupType.AllianceCityRequiredTechnologiesPopup; }
        }
    }
}
