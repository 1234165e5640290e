/*
 * Requests one alliance's tournament rating for a prototype; the long alliance id is narrowed to
 * int in the request.
 */
namespace Assets.Core.Model.Gameplay.Ratings.Tournaments.Alliance
{
    public class GetAllianceInTournamentRatingCmd : TournamentsRatingsCmd
    {
        public GetAllianceInTournamentRatingCmd(int prorotypeId, long allinceId)
            : base("Rating.GetAllianceInTournamentRating",
                 new Input { PrototypeId = prorotypeId, AllianceId = (int)allinceId })
        {
        }
    }
}
