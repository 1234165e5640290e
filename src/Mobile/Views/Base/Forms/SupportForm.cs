/*
 * Support form view over SupportFormContext; it only reports FormType.SupportForm and inherits the
 * rest.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Faq;

namespace Assets.Mobile.Views.Base.Forms
{
	using ViewModel = Assets.Core.ViewModel;

	public class SupportForm : Form<SupportFormContext>
	{
		public override ViewModel.FormType Type
		{
			get { return ViewModel.FormType.SupportForm; }
		}
	}
}
