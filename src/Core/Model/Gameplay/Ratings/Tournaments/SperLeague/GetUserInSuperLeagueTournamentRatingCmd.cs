/*
 * Sends a superleague tournament rating request whose whole payload is the prototype id. OnOk
 * leaves every cache untouched.
 */
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Ratings.Tournaments.SperLeague
{
    public class GetUserInSuperLeagueTournamentRatingCmd : GameCmd
        <int, RatingOutput>
    {
        public GetUserInSuperLeagueTournamentRatingCmd(int prototypeId)
        {
            Init("Rating.GetUserInSuperLeagueTournamentRating", prototypeId);
        }

        protected override void OnOk(RatingOutput result)
        {
        }
    }
}
