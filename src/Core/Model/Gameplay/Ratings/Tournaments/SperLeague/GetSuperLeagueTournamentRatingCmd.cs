/*
 * Requests the superleague tournament rating for a prototype, passing the league and count in the
 * request.
 */
namespace Assets.Core.Model.Gameplay.Ratings.Tournaments.SperLeague
{
    public class GetSuperLeagueTournamentRatingCmd : TournamentsRatingsCmd
    {
        public GetSuperLeagueTournamentRatingCmd(int prototypeId, int league, int count)
            : base("Rating.GetSuperLeagueTournamentRating",
                   new Input { PrototypeId = prototypeId, League = league, Count = count })
        {
        }
    }
}
