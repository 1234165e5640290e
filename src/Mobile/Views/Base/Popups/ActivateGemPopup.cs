/*
 * Popup view over ActivateGemPopupContext; it only reports PopupType.ActivateGemPopup and inherits
 * the rest.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
	using ViewModel = Assets.Core.ViewModel;

	public class ActivateGemPopup : Popup<ActivateGemPopupContext>
	{
		public override ViewModel.PopupType Type { get { return ViewModel.PopupType.ActivateGemPopup; } }
	}
}
