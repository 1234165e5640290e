using Assets.Mobile.ViewModel.Base.Forms.Tournaments;

namespace Assets.Mobile.ViewModel.Military.Forms.Tournaments
{
	/// <summary>
	/// The military flavour's tournament reward track; its views bind it under its own type.
	/// </summary>
	public class MilitaryTournamentTrophyItemContext : TournamentTrophyItemContext
	{
	}
}
