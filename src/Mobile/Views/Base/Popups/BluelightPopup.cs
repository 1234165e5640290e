/*
 * Internal modal popup over BlueLightPopupContext; it reports PopupType.BlueLightPopup and
 * inherits the rest from Popup.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
	using ViewModel = Assets.Core.ViewModel;

	class BlueLightPopup : Popup<BlueLightPopupContext>
	{
		public override ViewModel.PopupType Type { get { return ViewModel.PopupType.BlueLightPopup; } }

		public override bool IsModal { get { return true; } }
	}
}
