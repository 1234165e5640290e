/*
 * Form view over ViralityContext; it only reports FormType.ViralityForm and inherits the rest from
 * Form.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Virality;

namespace Assets.Mobile.Views.Base.Forms
{
	using ViewModel = Assets.Core.ViewModel;

	public class ViralityForm : Form<ViralityContext>
	{
		public override ViewModel.FormType Type
		{
			get { return ViewModel.FormType.ViralityForm; }
		}
	}
}
