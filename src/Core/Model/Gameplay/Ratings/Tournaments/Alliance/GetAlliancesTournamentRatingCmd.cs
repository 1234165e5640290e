/*
 * Requests the alliance tournament rating of one league, passing league, count and prototype id in
 * the request.
 */
namespace Assets.Core.Model.Gameplay.Ratings.Tournaments.Alliance
{
    public class GetAlliancesTournamentRatingCmd : TournamentsRatingsCmd
    {
        public GetAlliancesTournamentRatingCmd(int league, int count, int prototypeId)
            : base("Rating.GetAlliancesTournamentRating",
                   new Input { PrototypeId = prototypeId, League = league, Count = count })
        {
        }
    }
}
