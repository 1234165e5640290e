/*
 * Provides the read side of achievement tracking over a user's game data. It owns the set of
 * read-achievement entries and can hand them out and clear them in one step. It maps each
 * achievement type to the statistic that measures progress toward it, and filters achievements
 * whose prize is available. Subclasses mutate the set and raise the shared OnAchievementsChanged
 * event.
 */
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Core.Model.Gameplay.Achievements
{
    public abstract class AchievementsWrapperReadOnly
    {
        protected readonly Assets.Core.Model.Gameplay.Users.Data.UserGameData GameData;
        /// <summary>
        /// Entries collect here until PurgeReadAchievements drains them. ReadAchievementDto
        /// declares no equality members, so the set compares entries by reference.
        /// </summary>
        protected readonly HashSet<ReadAchievementDto> ReadAchievements;

        public UserEvent OnAchievementsChanged = new UserEvent("Achievements.OnAchievementsChanged");

        protected AchievementsWrapperReadOnly(User user)
        {
            GameData = user.GameData.MustBeUpdatable();
            ReadAchievements = new HashSet<ReadAchievementDto>();
        }
        /// <summary>
        /// Returns null rather than an empty array when nothing is pending, so callers must check
        /// for null. Otherwise it copies the entries out and clears the set, so a second call made
        /// right after returns null.
        /// </summary>
        public ReadAchievementDto[] PurgeReadAchievements()
        {
            if (ReadAchievements.Count == 0)
            {
                return null;
            }

            List<ReadAchievementDto> list = new List<ReadAchievementDto>(ReadAchievements);
            ReadAchievements.Clear();
            return list.ToArray();
        }
        /// <summary>
        /// Each type reads one counter from StatsData. Resource types read a single resource of
        /// MinedResources or TreasuresCollected, while ResourcesMining uses
        /// MinedResources.Capacity(). Any type without a case falls through to 0.
        /// </summary>
        public double GetPoints(AchievementTypeId achievementTypeId)
        {
            var stats = GameData.StatsData;
            switch (achievementTypeId)
            {
                case AchievementTypeId.RatingTop10:
                    return stats.ReachedTop10;
                case AchievementTypeId.RatingWin:
                    return stats.WonRating;
                case AchievementTypeId.SectorsLiberation:
                    return stats.LiberatedOtherSectors;
                case AchievementTypeId.ReinforcementsSent:
                    return stats.ReinforcementTroopsSent;
                case AchievementTypeId.FunctionalBuildings:
                    return stats.FunctionalBuildingsFinished;
                case AchievementTypeId.FunctionalBuildingsUpgrade:
                    return stats.FunctionalBuildingsUpgraded;
                case AchievementTypeId.DecorBuildings:
                    return stats.DecorBuildingsFinished;
                case AchievementTypeId.DefensiveBuildings:
                    return stats.DefensiveBuildingsFinished;
                case AchievementTypeId.ResourcesMining:
                    return stats.MinedResources.Capacity();
                case AchievementTypeId.MoneyMining:
                    return stats.MinedResources.Money;
                case AchievementTypeId.TitaniteMining:
                    return stats.MinedResources.Titanite;
                case AchievementTypeId.UraniumMining:
                    return stats.MinedResources.Uranium;
                case AchievementTypeId.TechnologiesLearning:
                    return stats.TechnologiesLearned;
                case AchievementTypeId.TechnologiesUpgrading:
                    return stats.TechnologiesUpgraded;
                case AchievementTypeId.InfantryTroopsTraining:
                    return stats.InfantryTroopsBuilt;
                case AchievementTypeId.ArmouredTroopsTraining:
                    return stats.ArmouredTroopsBuilt;
                case AchievementTypeId.ArtilleryTroopsTraining:
                    return stats.ArtilleryTroopsBuilt;
                case AchievementTypeId.AerospaceTroopsTraining:
                    return stats.AerospaceTroopsBuilt;
                case AchievementTypeId.AttackingTroopsTraining:
                    return stats.AttackingTroopsBuilt;
                case AchievementTypeId.DefensiveTroopsTraining:
                    return stats.DefensiveTroopsBuilt;
                case AchievementTypeId.SuccessfulIntelligence:
                    return stats.SuccessfulIntelligenceCount;
                case AchievementTypeId.InvitedFriends:
                    return stats.FriendsInvitedCount;
                case AchievementTypeId.ClanMembers:
                    return stats.ClanMembers;
                case AchievementTypeId.OwnOffersAccepted:
                    return stats.OwnOffersAccepted;
                case AchievementTypeId.TitaniumTreasureBoxes:
                    return stats.TreasuresCollected.Titanite;
                case AchievementTypeId.UraniumTreasureBoxes:
                    return stats.TreasuresCollected.Uranium;
                case AchievementTypeId.MoneyTreasureBoxes:
                    return stats.TreasuresCollected.Money;
                case AchievementTypeId.CyborgsCreated:
                    return stats.CyborgsCreated;
                case AchievementTypeId.InvitationSent:
                    return stats.InvitationSent;
                case AchievementTypeId.FriendsRegistered:
                    return stats.RegisteredFriends;
                case AchievementTypeId.FriendsReached15:
                    return stats.FriendsReached15;
                case AchievementTypeId.SectorAttack:
                    return stats.SuccessfulAttackCount;
            }
            return 0;
        }

        /// <summary>
        /// The query is lazy, so it reflects the achievements and their IsPrizeAvailable flags at
        /// the time it is enumerated.
        /// </summary>
        public IEnumerable<Achievement> GetAchievementsWithPrizes(AchievementTypeId achievementTypeId)
        {
            return GameData.StatsData.Achievements.Where(x => x.TypeId == achievementTypeId && x.IsPrizeAvailable);
        }
    }
}
