/*
 * Popup view over AllianceMessageRecipientsContext; it only reports
 * PopupType.AllianceMessageRecipientsPopup and inherits the rest from Popup.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    using ViewModel = Assets.Core.ViewModel;

    public class AllianceMessageRecipientsPopup : Popup<AllianceMessageRecipientsContext>
    {
		public override ViewModel.PopupType Type { get { return ViewModel.PopupType.AllianceMessageRecipientsPopup; } }
    }
}
