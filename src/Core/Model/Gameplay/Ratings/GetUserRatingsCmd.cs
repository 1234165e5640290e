/*
 * Loads one user's ratings with positions and caches them in RatingManager for every period. The
 * cache is reused only while its all-time entry is fresh.
 */
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Ratings
{
    public class GetUserRatingsCmd : GameCmd
        <long, UserRatingsOutput>
    {
        private readonly long _userId;

        public GetUserRatingsCmd(long userId)
        {
            _userId = userId;
            Init("Rating.GetUserRatingsWithPosition", userId);
        }

        protected override bool OnStarting()
        {
            var rating = AppModel.Ratings[_userId, RatingPeriod.AllTime];
            if (rating == null)
                return false;

            var now = AppModel.ServerTime.UtcNow;
            var elapsed = now - rating.LastUpdateTime;
            // With the 10-minute timeout, a rating updated 12 minutes ago counts as stale and
            // OnStarting returns false; one updated 4 minutes ago returns true.
            var isArchive = elapsed > AppModel.Ratings.UserRatingUpdateTimeout;
            return !isArchive;
        }

        protected override void OnOk(UserRatingsOutput result)
        {
            if (result == null)
                return;

            AppModel.Ratings.Update(_userId, result);
        }
    }
}
