/*
 * Declares a form bound to MilitaryTournamentSelectorContext whose Type property always reports
 * FormType.TournamentSelectorForm to callers.
 */
using Assets.Core.Views.Base.Common;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military.Forms.Tournaments;

namespace Assets.Mobile.Views.Military.Forms {
    public class MilitaryTournamentSelectorForm : Form<MilitaryTournamentSelectorContext> {
        public override FormType Type { get { return FormType.TournamentSelectorForm; } }
    }
}
