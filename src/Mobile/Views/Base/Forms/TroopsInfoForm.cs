/*
 * Form view over TroopsInfoContext; it reports FormType.TroopsInfo and inherits the rest from
 * Form.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo;

namespace Assets.Mobile.Views.Base.Forms
{
	using ViewModel = Assets.Core.ViewModel;

	public class TroopsInfoForm : Form<TroopsInfoContext>
	{
		public override ViewModel.FormType Type
		{
			get { return ViewModel.FormType.TroopsInfo; }
		}
	}
}
