/*
 * Tournament form context whose description tab is a new MilitaryTournamentInfoContext, created
 * each time the base class asks for it.
 */
using Assets.Core.Model.Gameplay;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Military.Forms.Tournaments
{
    public class MilitaryTournamentContext : TournamentContext
    {
        protected override IContext GetDescriptionTab()
        {
            return new MilitaryTournamentInfoContext();
        }
    }
}
