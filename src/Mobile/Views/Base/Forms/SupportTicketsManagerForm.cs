/*
 * Internal form view over SupportTicketsManagerContext; it only reports
 * FormType.SupportTicketsManagerForm and inherits the rest from Form.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Faq;

namespace Assets.Mobile.Views.Base.Forms
{
	using ViewModel = Assets.Core.ViewModel;

	class SupportTicketsManagerForm : Form<SupportTicketsManagerContext>
	{
		public override ViewModel.FormType Type
		{
			get { return ViewModel.FormType.SupportTicketsManagerForm; }
		}
	}
}
