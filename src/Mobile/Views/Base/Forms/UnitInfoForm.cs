/*
 * Form view over UnitInfoContext; it only reports FormType.UnitInfoForm and inherits the rest from
 * Form.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.UnitInfo;

namespace Assets.Mobile.Views.Base.Forms
{
	using ViewModel = Assets.Core.ViewModel;

	public class UnitInfoForm : Form<UnitInfoContext>
	{
		public override ViewModel.FormType Type
		{
			get { return ViewModel.FormType.UnitInfoForm; }
		}
	}
}
