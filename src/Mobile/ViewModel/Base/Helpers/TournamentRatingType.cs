/*
 * Selects one of four tournament ratings, from personal at 0 to super league at 3.
 */
namespace Assets.Mobile.ViewModel.Base.Helpers{
	public enum TournamentRatingType{
		PersonalRating = 0,
		AllianceRating = 1,
		GroupRating = 2,
		SuperLeagueRating = 3
	}
}
