/*
 * Static achievement definitions: each type lists per-level prize data, deserialized through
 * one-letter JSON keys that must match the data.
 */
namespace Assets.Core.Model.Gameplay.Achievements
{
    using System.Collections.Generic;
    using Troops;
    using Common;

    #region AchievementType
    
    public class AchievementType
    {
        [Json.Json("i")]
        public AchievementTypeId TypeId;
        /// <summary>
        /// One entry per level, in the order of the JSON list.
        /// </summary>
        [Json.Json("l")]
        public List<AchievementTypeLevelInfo> LevelInfos;
    }
    
    public class AchievementTypeLevelInfo
    {
        [Json.Json("t")]
        public Troops TroopsPrize;
        [Json.Json("r")]
        public Resources Resources;
        [Json.Json("e")]
        public int SkillPoints;
        [Json.Json("p")]
        public double GoldMoneyPrize;
        [Json.Json("c")]
        public int ConstructionBlockPrize;
        [Json.Json("b")]
        public Dictionary<int, int> BlackMarketItemsPrize;
        [Json.Json("z")]
        public int VipPoints;
        [Json.Json("x")]
        public int RobberyCounter;
    }
    
    #endregion
}
