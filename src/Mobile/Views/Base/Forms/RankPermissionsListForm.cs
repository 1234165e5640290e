/*
 * Form view over RankPermissionsListContext; it only reports FormType.RankPermissionsListForm and
 * inherits the rest from Form.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.RanksPermissions;

namespace Assets.Mobile.Views.Base.Forms
{
	using ViewModel = Assets.Core.ViewModel;

	public class RankPermissionsListForm : Form<RankPermissionsListContext>
	{
		public override ViewModel.FormType Type
		{
			get { return ViewModel.FormType.RankPermissionsListForm; }
		}
	}
}
