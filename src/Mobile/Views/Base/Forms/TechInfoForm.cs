/*
 * Form view over TechInfoContext; it only reports FormType.TechInfoForm and inherits the rest from
 * Form.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.TechInfo;

namespace Assets.Mobile.Views.Base.Forms
{
	using ViewModel = Assets.Core.ViewModel;

	public class TechInfoForm : Form<TechInfoContext>
	{
		public override ViewModel.FormType Type
		{
			get { return ViewModel.FormType.TechInfoForm; }
		}
	}
}
