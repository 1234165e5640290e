/*
 * Form view over ScientificCenterContext; it only reports FormType.ScientificCenterForm and
 * inherits every other behaviour from Form.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.ScientificCenter;

namespace Assets.Mobile.Views.Base.Forms
{
	using ViewModel = Assets.Core.ViewModel;

	public class ScientificCenterForm : Form<ScientificCenterContext>
	{
		public override ViewModel.FormType Type
		{
			get { return ViewModel.FormType.ScientificCenterForm; }
		}
	}
}
