/*
 * Avatar selection form over SelectAvatarFormContext; it only reports FormType.SelectAvatarForm
 * and inherits the rest.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.SelectAvatar;

namespace Assets.Mobile.Views.Base.Forms
{
	using ViewModel = Assets.Core.ViewModel;

	public class SelectAvatarForm : Form<SelectAvatarFormContext>
	{
		public override ViewModel.FormType Type
		{
			get { return ViewModel.FormType.SelectAvatarForm; }
		}
	}
}
