/*
 * Form view over TreasureBoxContext; it only reports FormType.TreasureBoxForm and inherits every
 * other behaviour from Form.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.TreasureBox;

namespace Assets.Mobile.Views.Base.Forms
{
	using ViewModel = Assets.Core.ViewModel;

	public class TreasureBoxForm : Form<TreasureBoxContext>
	{
		public override ViewModel.FormType Type
		{
			get { return ViewModel.FormType.TreasureBoxForm; }
		}
	}
}
