/*
 * Builds the list of reward entries to show for a user's achievement of a given type. The level is
 * picked from the user's achievement records: the first one with an available prize, or else the
 * last one read, optionally moved back by an offset to show the previous level. That level's
 * static info is turned into trophy parameters, and the result is sorted by trophy weight.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Achievements;
using Assets.Core.Model.Gameplay.Static;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public static class ViralityHelper
    {
        #region stat

        public static Achievement GetFirstAvailabelAchievement(UserReadGuard user, AchievementTypeId typeId)
        {
            return user.Stats.Achievements.FirstOrDefault(a => a.TypeId == typeId && a.IsPrizeAvailable);
        }

        private static Achievement GetLastReadAchievement(UserReadGuard user, AchievementTypeId typeId)
        {
            return user.Stats.Achievements.LastOrDefault(a => a.TypeId == typeId && a.IsRead);
        }

        private static void GetAchievementLevelInfo(UserReadGuard user, AchievementType type, out AchievementTypeLevelInfo levelInfo, out int curLevelIndex, int offset = 0)
        {
            levelInfo = null;
            curLevelIndex = 0;
            var lastRead = GetLastReadAchievement(user, type.TypeId);
            var firstAvailabel = GetFirstAvailabelAchievement(user, type.TypeId);
            if (firstAvailabel != null)
            {
                // An available level 3 gives index 2, its own entry, while a last read level 3
                // gives index 3, one entry past it.
                curLevelIndex = firstAvailabel.Level - 1 - offset;
            }
            else if (lastRead != null)
            {
                curLevelIndex = lastRead.Level - offset;
            }
            // An index out of range leaves levelInfo null, and callers then return null. For
            // example, with no records and offset 1 the index is -1.
            if (curLevelIndex >= type.LevelInfos.Count || curLevelIndex < 0) return;
            levelInfo = type.LevelInfos[curLevelIndex];
        }

        public static IEnumerable<Parameters> GetAchievementReward(UserReadGuard user, AchievementTypeId typeId)
        {
            return GetAchievementReward(user, StaticData.Current.AchievementData.GetAchievementType(typeId));
        }

        public static IEnumerable<Parameters> GetPreviousAchievementReward(UserReadGuard user, AchievementTypeId typeId)
        {
            // Offset 1 moves one entry back from the index the current reward would use.
            return GetAchievementReward(user, StaticData.Current.AchievementData.GetAchievementType(typeId), 1);
        }

        public static IEnumerable<Parameters> GetAchievementReward(UserReadGuard user, AchievementType type, int offset = 0)
        {
            if (type == null) return null;
            AchievementTypeLevelInfo levelInfo;
            int curLevelIndex;
            GetAchievementLevelInfo(user, type, out levelInfo, out curLevelIndex, offset);
            if (levelInfo == null) return null;
            var prizeResource = levelInfo.Resources ?? new Core.Model.Gameplay.Common.Resources();
            // The gold prize is added for a moment so it is converted along with the other
            // resources. ToList runs the conversion before the next line subtracts the gold again,
            // which restores the value on the level's Resources.
            prizeResource.GoldMoney += levelInfo.GoldMoneyPrize;
            var result = TrophiesHelper.GetTrophiesContexts(prizeResource).ToList();
            prizeResource.GoldMoney -= levelInfo.GoldMoneyPrize;
            if (levelInfo.SkillPoints > 0)
                result.Add(new Parameters { Trophy = Types.SkillPoints, DoubleValue = levelInfo.SkillPoints });
            if (levelInfo.ConstructionBlockPrize > 0)
                result.Add(new Parameters { Trophy = Types.ConstructionBlocks, DoubleValue = levelInfo.ConstructionBlockPrize });
            if (levelInfo.BlackMarketItemsPrize.Count != 0)
                result.AddRange(TrophiesHelper.GetBlackMarketItems(user, levelInfo.BlackMarketItemsPrize));

            if (levelInfo.VipPoints > 0)
                result.Add(new Parameters { Trophy = Types.VipPoints, DoubleValue = levelInfo.VipPoints });

            var robberyCount = GetRobberyCount(type, levelInfo, curLevelIndex);
            if (robberyCount > 0)
                result.Add(new Parameters { Trophy = Types.Robberies, Count = robberyCount });

            if (levelInfo.TroopsPrize != null)
                result.AddRange(TrophiesHelper.GetTrophiesContexts(levelInfo.TroopsPrize));

            // Sorting happens lazily, each time the caller enumerates the result.
            return result.OrderByDescending(t => TrophiesHelper.GetTrophyWeight(t));
        }

        /// <summary>
        /// The robbery prize is this level's counter minus the counter of the nearest earlier level
        /// that has a positive one. With counters 2, 0, 5, index 2 gives 5 - 2 = 3. At index 0, or
        /// when no earlier level has a positive counter, the full counter is returned.
        /// </summary>
        private static int GetRobberyCount(AchievementType type, AchievementTypeLevelInfo levelInfo, int currLevel)
        {
            if (type == null || levelInfo == null) return 0;
            var count = levelInfo.RobberyCounter;
            for (int i = currLevel - 1; i >= 0; i--)
            {
                var info = type.LevelInfos[i];
                if (info.RobberyCounter > 0)
                {
                    count -= info.RobberyCounter;
                    break;
                }
            }
            return count;
        }
        #endregion
    }
}
