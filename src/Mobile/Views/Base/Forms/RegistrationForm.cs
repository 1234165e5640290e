/*
 * Registration form view over RegistrationContext; it only reports FormType.RegistrationForm and
 * inherits the rest from Form.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Authorization;

namespace Assets.Mobile.Views.Base.Forms
{
	using ViewModel = Assets.Core.ViewModel;

	public class RegistrationForm : Form<RegistrationContext>
	{
		public override ViewModel.FormType Type
		{
			get { return ViewModel.FormType.RegistrationForm; }
		}
	}
}
