/*
 * Tournament text alerts: Cooloff (0), InTournament, NoFlag and NoText.
 */
namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public enum TournamentTextAlert
    {
        Cooloff,
        InTournament,
        NoFlag,
        NoText
    }
}
