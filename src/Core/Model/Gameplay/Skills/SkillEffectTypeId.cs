/*
 * Ids for the effects a skill can have. They run 1 to 10 with no gaps, and None at 0 means no
 * effect. Every value is explicit, so reordering the members does not change any number.
 */
namespace Assets.Core.Model.Gameplay.Skills
{
    public enum SkillEffectTypeId
    {
        None = 0,
        TroopsMovementSpeed = 1,
        TroopsTrainingSpeed = 2,
        TroopsResourcesConsumtion = 3,
        TechnologyResearchSpeed = 4,
        CyborgsCount = 5,
        BuildingRepairSpeed = 6,
        OccupiedLocationsLimit = 7,
        MutationCost = 8,
        BattleExperience = 9,
        AdditionalRobberyCount = 10, // 0x0000000A
    }
}
