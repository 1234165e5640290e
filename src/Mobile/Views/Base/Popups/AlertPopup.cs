/*
 * Modal alert popup over AlertPopupContext; a cancel attempt goes to the context's CancelAlert and
 * not to the base handler.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
	using ViewModel = Assets.Core.ViewModel;

	public class AlertPopup : Popup<AlertPopupContext>
	{
		public override ViewModel.PopupType Type { get { return ViewModel.PopupType.AlertPopup; } }

		public override bool IsModal { get { return true; } }

		protected override void OnTryCancel()
		{
			Context.CancelAlert();
		}
	}
}
