/*
 * Support dialog form over SupportDialogFormContext; it only reports FormType.SupportDialogForm
 * and inherits the rest from Form.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Faq;

namespace Assets.Mobile.Views.Base.Forms
{
	using ViewModel = Assets.Core.ViewModel;

	public class SupportDialogForm : Form<SupportDialogFormContext>
	{
		public override ViewModel.FormType Type
		{
			get { return ViewModel.FormType.SupportDialogForm; }
		}
	}
}
