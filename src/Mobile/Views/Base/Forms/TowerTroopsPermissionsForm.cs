/*
 * Form view over TowerTroopsPermissionsContext; it only reports
 * FormType.TowerTroopsPermissionsForm and inherits every other behaviour from the Form base.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.TowerTroopsPermissionsForm;

namespace Assets.Mobile.Views.Base.Forms
{
	using ViewModel = Assets.Core.ViewModel;

	public class TowerTroopsPermissionsForm : Form<TowerTroopsPermissionsContext>
	{
		public override ViewModel.FormType Type
		{
			get { return ViewModel.FormType.TowerTroopsPermissionsForm; }
		}
	}
}
