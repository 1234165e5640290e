/*
 * Tournament form view over TournamentContext; it only reports FormType.TournamentForm and
 * inherits the rest from Form.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;

namespace Assets.Mobile.Views.Base.Forms
{
	using ViewModel = Assets.Core.ViewModel;

	public class TournamentForm : Form<TournamentContext>
	{
		public override ViewModel.FormType Type
		{
			get { return ViewModel.FormType.TournamentForm; }
		}
	}
}
