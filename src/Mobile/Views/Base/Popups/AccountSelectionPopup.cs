/*
 * Popup view over AccountSelectionContext; it only reports PopupType.AccountSelectionPopup and
 * inherits the rest from Popup.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
	using ViewModel = Assets.Core.ViewModel;

	public class AccountSelectionPopup : Popup<AccountSelectionContext>
	{
		public override ViewModel.PopupType Type { get { return ViewModel.PopupType.AccountSelectionPopup; } }
	}
}
