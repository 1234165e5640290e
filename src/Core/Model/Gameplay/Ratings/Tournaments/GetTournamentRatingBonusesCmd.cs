/*
 * Fetches the bonus tables of one tournament prototype and caches them in RatingManager as a
 * TournamentPrize. OnStarting answers from that cache when an entry exists for the prototype,
 * putting its four tables into an Output. OnOk packs the four reply tables back in the order user,
 * alliance, group, superleague.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Ratings.Tournaments
{
    public class GetTournamentRatingBonusesCmd : GameCmd
        <int, GetTournamentRatingBonusesCmd.Output>
    {
        private readonly int _prototypeId;

        public GetTournamentRatingBonusesCmd(int prototypeId)
        {
            _prototypeId = prototypeId;
            Init("Rating.GetTournamentRatingBonuses", prototypeId);
        }

        protected override bool OnStarting()
        {
            var prizes = AppModel.Ratings.GetTournamentPrizes(_prototypeId);
            if (prizes == null)
                return false;
            // Any table that was null in the cache is null in this response too.
            Response.InitFromCache(new Output { TournamentUserRatingToBonuses = prizes.UserRatingToBonuses, TournamentAllianceRatingToBonuses = prizes.AllianceRatingToBonuses, TournamentGroupRatingBonuses = prizes.GroupRatingBonuses, TournamentSuperleagueBonuses = prizes.SuperleagueBonuses });
            return true;
        }

        protected override void OnOk(Output result)
        {
            if (result == null)
                return;

            // The whole TournamentPrize for the prototype is replaced, so tables missing from the
            // reply become null in the cache.
            AppModel.Ratings.UpdateTournamentPrizes(_prototypeId, new TournamentPrize(result.TournamentUserRatingToBonuses, result.TournamentAllianceRatingToBonuses, result.TournamentGroupRatingBonuses, result.TournamentSuperleagueBonuses));
        }

        public class Output
        {
            [Json.JsonAttribute("lrb")]
            public List<BonusScale> TournamentUserRatingToBonuses;
            [Json.JsonAttribute("larb")]
            public List<BonusScale> TournamentAllianceRatingToBonuses;
            [Json.JsonAttribute("lsrb")]
            public List<TournamentUserGroup> TournamentGroupRatingBonuses;
            [Json.JsonAttribute("lgrb")]
            public BonusScale TournamentSuperleagueBonuses;
        }
    }
}
