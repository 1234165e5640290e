/*
 * Stats a tournament can be ranked by. None is -1, and 1 through 17 run without gaps; then come 76
 * and 100. A default value of 0 matches no member.
 */
using Assets.Core.Model.Utils.Attributes;

namespace Assets.Core.Model.Gameplay.Quests.Data
{
    public enum TournamentStatsType
    {
        None = -1,
        PvP = 1,
        PvE = 2,
        TroopsTrained = 3,
        ResourcesRobbed = 4,
        TowerTroopsKilled = 5,
        BuildingsFinished = 6,
        TechnologiesFinished = 7,
        ExperienceGained = 8,
        DynamicMinePvPAvp = 9,
        DynamicMineResourcesCollected = 10,
        DynamicMinePvP = 11,
        DynamicMineResourcesCollectedAvp = 12,
        DragonMonsterKilled = 13,
        DragonAbilityFinished = 14,
        UpgradeAllianceCity = 15,
        DowngradeEnemyAllianceCity = 16,
        AllianceCityToopsKilled = 17,
        /// <summary>
        /// UpgradeTechAndBuildings sits far outside the 1 to 17 run, at 76.
        /// </summary>
        UpgradeTechAndBuildings = 76,
        /// <summary>
        /// AllianceCityFlags is the only member with a TournamentStatsType attribute, and it sets
        /// Alliance to true.
        /// </summary>
        [TournamentStatsType(Alliance = true)] AllianceCityFlags = 100
    }
}
