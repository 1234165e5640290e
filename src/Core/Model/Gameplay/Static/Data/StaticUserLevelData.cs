/*
 * JSON-mapped user level settings: points per level, prizes by level, point awards for technology
 * and building actions, and an auto-select unit level range. GetPrize merges level prizes over a
 * range.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common;

namespace Assets.Core.Model.Gameplay.Static.Data
{
    public class StaticUserLevelData
    {
        [Json.Json("p")]
        public int[] PointsForLevel;

        [Json.Json("a")]
        public Dictionary<int, UserPrize> PrizesForLevel;

        [Json.Json("t")]
        public int TechnologyLearnedPoints;
        [Json.Json("td")]
        public int TechnologyWithDrawingsLearnedPoints;
        [Json.Json("tu")]
        public int TechnologyUpgradePoints;
        [Json.Json("bf")]
        public int BuildingFunctionalPoints;
        [Json.Json("bfu")]
        public int BuildingFunctionalUpgradePoints;
        [Json.Json("as")]
        public int AutoSelectUnitsLevelRange;

        public StaticUserLevelData()
        {
        }

        public UserPrize GetPrize(int startLevel, int endLevel)
        {
            // Merges the prize of each level from startLevel to endLevel inclusive that has one.
            // For example, 3 to 5 with prizes only at 3 and 5 merges those two. A startLevel above
            // endLevel returns the empty prize.
            UserPrize prizes = new UserPrize();
            for (var i = startLevel; i <= endLevel; i++)
            {
                // Reads the table on the global StaticData.Current instance, not this object's own
                // PrizesForLevel.
                if (StaticData.Current.UserLevelData.PrizesForLevel.ContainsKey(i))
                {
                    prizes = prizes.Merge(StaticData.Current.UserLevelData.PrizesForLevel[i]);
                }
            }
            return prizes;
        }
    }
}
