/*
 * Fetches prize lists for several rating types in one request, sending the whole type array as
 * payload. Each returned list is stored in RatingManager under the type named in its own entry.
 */
using System.Collections.Generic;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Ratings
{
    public class GetRatingsPrizesCmd
        : GameCmd<RatingType[], List<GetRatingsPrizesCmd.Output>>
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly RatingType[] _ratingTypes;

        public GetRatingsPrizesCmd(params RatingType[] ratingTypes)
        {
            _ratingTypes = ratingTypes;
            Init("Rating.GetPrizes2", ratingTypes);
        }

        protected override bool OnStarting()
        {
            // Returns false as soon as one type has no cached list; an empty array passes straight
            // through to true.
            foreach (var ratingType in _ratingTypes)
	        {
                var prizes = AppModel.Ratings.GetPrizes(ratingType);
                if (prizes == null)
                    return false;
	        }
            return true;
        }

        protected override void OnOk(List<Output> result)
        {
            if (result == null)
                return;

            // The first entry without a list is logged and ends the loop, so entries after it are
            // not stored, while those before it stay cached.
            foreach (var output in result)
            {
                if (output.Prizes == null)
                {
                    Log.ErrorFormat("Server did not return prizes for rating [RatingType: {0}]", (int)output.RatingType);
                    return;
                }
                // Stored under the entry's own type, not by its position in the request array.
                AppModel.Ratings.UpdatePrizes((int)output.RatingType, output.Prizes);
            }
        }

        public class Output
        {
            [Json.JsonAttribute("t")] public RatingType RatingType;
            [Json.JsonAttribute("p")] public System.Collections.Generic.List<UserPrize> Prizes;
        }
    }
}
