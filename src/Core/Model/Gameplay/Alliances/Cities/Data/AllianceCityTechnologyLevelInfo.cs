/*
 * Static settings for one level of a city technology. These are its tech point price, the
 * technologies and levels it requires, its build time in seconds, and the troop and influence
 * bonuses it grants to the listed troop groups.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Data
{
    public class AllianceCityTechnologyLevelInfo
    {
        [Json("t")]
        public int AllianceTechPointsPrice;

        [Json("r")]
        public List<RequiredCityTechnology> RequiredCityTechnologies;

        [Json("u")]
        public double ConstructionSeconds;
        
        [Json("a")]
        public double TroopsAttackBonusPercent;

        [Json("d")]
        public double TroopsDefenceBonusPercent;

        [Json("m")]
        public double TroopsMovementSpeedBonusPercent;

        [Json("c")]
        public double TroopsResourcesConsumptionBonusPercent;

        [Json("f")]
        public double InfluenceBonus;

        [Json("g")]
        public List<int> AffectedTroopsGroupIds;
    }

    /// <summary>
    /// One prerequisite: a technology type id and the level it must reach.
    /// </summary>
    public class RequiredCityTechnology
    {
        [Json("i")]
        public int TypeId;

        [Json("l")]
        public int Level;
    }
}
