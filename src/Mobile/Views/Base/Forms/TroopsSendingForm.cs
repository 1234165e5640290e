/*
 * Form view over TroopsSendingContext; it only reports FormType.TroopsSendingForm and inherits the
 * rest from Form.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;

namespace Assets.Mobile.Views.Base.Forms
{
	using ViewModel = Assets.Core.ViewModel;

	public class TroopsSendingForm : Form<TroopsSendingContext>
	{
		public override ViewModel.FormType Type
		{
			get { return ViewModel.FormType.TroopsSendingForm; }
		}
	}
}
