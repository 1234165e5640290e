/*
 * Declares a form bound to MilitaryTournamentContext whose Type property always reports
 * FormType.TournamentForm.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Forms.Tournaments;

namespace Assets.Mobile.Views.Military.Forms {
    public class MilitaryTournamentForm : Form<MilitaryTournamentContext> {
        public override FormType Type { get { return FormType.TournamentForm; } }
    }
}
