/*
 * Requests the tournament rating of an alliance's users for a prototype, with a count; the long
 * alliance id is narrowed to int.
 */
namespace Assets.Core.Model.Gameplay.Ratings.Tournaments.Alliance
{
    public class GetAlliancesUsersTournamentRatingCmd : TournamentsRatingsCmd
    {
        public GetAlliancesUsersTournamentRatingCmd(int count, int prorotypeId, long allianceId)
            : base("Rating.GetAllianceUsersTournamentRating",
                   new Input { PrototypeId = prorotypeId, AllianceId = (int)allianceId, Count = count })
        {
        }
    }
}
