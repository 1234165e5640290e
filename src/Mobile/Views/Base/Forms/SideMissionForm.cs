/*
 * Side mission form over SideMissionContext; it only reports FormType.SideMissionForm and inherits
 * the rest from Form.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.SideMissions;

namespace Assets.Mobile.Views.Base.Forms
{
	using ViewModel = Assets.Core.ViewModel;

	public class SideMissionForm : Form<SideMissionContext>
	{
		public override ViewModel.FormType Type
		{
			get { return ViewModel.FormType.SideMissionForm; }
		}
	}
}
