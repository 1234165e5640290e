/*
 * Wisdom skill bonus kinds with explicit values from 1 to 29. They cover construction and research
 * speed, attack and defence for each troop class, resource production, troop speed, capacity and
 * consumption, and bunker, alliance city, hospital and tower bonuses.
 */
using UnityEngine;

namespace Assets.Core.Model.Gameplay.Wisdom.Data
{
    public enum WisdomSkillBonusType
    {
        ConstructionAcceleration = 1,
        ResearchAcceleration = 2,
        InfantryAttackBonus = 3,
        InfantryDefenceBonus = 4,
        ArmoredAttackBonus = 5,
        ArmoredDefenceBonus = 6,
        ArtileryAttackBonus = 7,
        ArtileryDefenceBonus = 8,
        AirAttackBonus = 9,
        AirDefenceBonus = 10,
        AllTroopsAttackBonus = 11,
        AllTroopsDefenceBonus = 12,
        AllTroopsAttackAndDefenceBonus = 13,
        UraniumProduction = 14,
        TitanitProduction = 15,
        MoneyProduction = 16,
        AllResourcesProduction = 17,
        DynamicMinesBonusMining = 18,
        TroopsSpeedBoost = 19,
        TroopsCapacityBoost = 20,
        /// <summary>
        /// No member takes the value 21; BunkerCapacity is 22, so the values are not contiguous.
        /// </summary>
        BunkerCapacity = 22,
        AllianceCityAttackBonus = 23,
        AllianceCityDefenceBonus = 24,
        TroopsConsumptionBonus = 25,
        HospitalHealingPower = 26,
        HospitalHealingSpeed = 27,
        TowerAttackBonus = 28,
        TowerDefenceBonus = 29
    }
}
