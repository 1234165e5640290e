/*
 * Form bound to FlagsTournamentContext that only reports FormType.FlagsTournamentForm; all other
 * behaviour comes from the generic Form base.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments.FlagsTournament;

namespace Assets.Mobile.Views.Base.Forms
{
    public class FlagsTournamentForm : Form<FlagsTournamentContext>
    {
        #region Form implementation

        public override FormType Type
        {
            get { return FormType.FlagsTournamentForm; }
        }
        #endregion
    }
}
