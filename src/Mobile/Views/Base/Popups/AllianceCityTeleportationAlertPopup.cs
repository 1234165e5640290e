/*
 * Popup over the generic PopupContext; it only reports
 * PopupType.AllianceCityTeleportationAlertPopup and inherits the rest from Popup.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel.Common.Contextes;

namespace Assets.Mobile.Views.Base.Popups
{
	using ViewModel = Assets.Core.ViewModel;

	public class AllianceCityTeleportationAlertPopup : Popup<PopupContext>
    {
		public override ViewModel.PopupType Type { get { return ViewModel.PopupType.AllianceCityTeleportationAlertPopup; } }
    }
}
