/*
 * Holds the four bonus tables of one tournament prototype, set once through the constructor.
 * RatingManager reads the user and alliance lists by league id minus one and the group list by
 * group id minus one; the superleague scale is a single value.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Data;

namespace Assets.Core.Model.Gameplay.Ratings.Tournaments
{
    public class TournamentPrize
    {
        public TournamentPrize(List<BonusScale> user, List<BonusScale> alliance, List<TournamentUserGroup> group, BonusScale super)
        {
            UserRatingToBonuses = user;
            AllianceRatingToBonuses = alliance;
            GroupRatingBonuses = group;
            SuperleagueBonuses = super;
        }

        public List<BonusScale> UserRatingToBonuses { get; private set; }
        public List<BonusScale> AllianceRatingToBonuses { get; private set; }
        public List<TournamentUserGroup> GroupRatingBonuses { get; private set; }
        public BonusScale SuperleagueBonuses { get; private set; }
    }
}
