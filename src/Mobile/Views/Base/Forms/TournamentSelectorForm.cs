/*
 * Form view over TournamentSelectorContext; it only reports FormType.TournamentSelectorForm and
 * inherits every other behaviour from Form.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;

namespace Assets.Mobile.Views.Base.Forms
{
	using ViewModel = Assets.Core.ViewModel;

	public class TournamentSelectorForm : Form<TournamentSelectorContext>
	{
		public override ViewModel.FormType Type
		{
			get { return ViewModel.FormType.TournamentSelectorForm; }
		}
	}
}
