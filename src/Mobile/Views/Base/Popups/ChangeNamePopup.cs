/*
 * Internal popup over ChangeNamePopupContext; it only reports PopupType.ChangeNamePopup and
 * inherits the rest.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
	using ViewModel = Assets.Core.ViewModel;

	internal class ChangeNamePopup : Popup<ChangeNamePopupContext>
	{
		public override ViewModel.PopupType Type { get { return ViewModel.PopupType.ChangeNamePopup; } }
	}
}
