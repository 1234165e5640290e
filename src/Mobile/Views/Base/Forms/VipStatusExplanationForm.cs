/*
 * Form view over VipStatusExplanationContext; it only reports FormType.VipStatusExplanationForm
 * and inherits the rest from Form.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.VipStatus;

namespace Assets.Mobile.Views.Base.Forms
{
	using ViewModel = Assets.Core.ViewModel;

	public class VipStatusExplanationForm : Form<VipStatusExplanationContext>
	{
		public override ViewModel.FormType Type { get { return ViewModel.FormType.VipStatusExplanationForm; } }
	}
}
