/*
 * Fetches the prize list of one rating type. It answers from the RatingManager cache when that
 * list is already held, and stores the server's list otherwise; the rating type itself is the
 * whole request payload.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Ratings
{
    public class GetRatingPrizesCmd : GameCmd
        <RatingType, GetRatingPrizesCmd.Output>
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly RatingType _ratingType;

        public GetRatingPrizesCmd(RatingType ratingType)
        {
            _ratingType = ratingType;
            Init("Rating.GetPrizes", ratingType);
        }

        protected override bool OnStarting()
        {
            // A null list means nothing is cached for this type, so no cached response is built.
            var prizes = AppModel.Ratings.GetPrizes(_ratingType);
            if (prizes == null)
                return false;

            Response.InitFromCache(new Output { Prizes = prizes, RatingType = _ratingType});
            return true;
        }

        protected override void OnOk(Output output)
        {
            // A missing list is only logged with the numeric type; the cache is left as it was.
            if (output.Prizes == null)
            {
                Log.ErrorFormat("Server not returned prizes for rating [RatingType: {0}]", (int)_ratingType);
                return;
            }
            AppModel.Ratings.UpdatePrizes((int)_ratingType, output.Prizes);
        }

        public class Output
        {
            [Json.JsonAttribute("t")] public RatingType RatingType;
            [Json.JsonAttribute("p")] public System.Collections.Generic.List<UserPrize> Prizes;
        }
    }
}
