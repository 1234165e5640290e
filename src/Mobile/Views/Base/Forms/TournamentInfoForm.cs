/*
 * Form view bound to TournamentTeaserContext; it reports FormType.TournamentTeaserForm and
 * inherits the rest from Form.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;

namespace Assets.Mobile.Views.Base.Forms
{
	using ViewModel = Assets.Core.ViewModel;

	public class TournamentInfoForm : Form<TournamentTeaserContext>
	{
		public override ViewModel.FormType Type
		{
			get { return ViewModel.FormType.TournamentTeaserForm; }
		}
	}
}
