namespace Assets.Core.Model.Gameplay.Common
{
    /// <summary>
    /// Members are grouped by meaning, not by number: InstantHospital = 12 comes after 18. The
    /// highest value is 20, and 11 is unused.
    /// </summary>
    public enum BoostTypeId
    {
        /// <summary>
        /// None is -1, so default(BoostTypeId) is InstantBuilding, not None.
        /// </summary>
        None = -1,

        InstantBuilding = 0,
        InstantTechnology = 1,
        InstantTroopsOrder = 2,
        InstantTroopsQueue = 6,
        InstantSkill = 13,
        InstantItemPowdering = 14,
        InstantInventoryItem = 15,
        InstantTroopsQueueAvailable = 16,
        InstantDragonAbility = 18,
        InstantHospital = 12,
        
        ResourcesTitanite = 3,
        ResourcesUranium = 4,
        ResourcesMoney = 5,
        ResourcesSilver = 17,

        ResourcesConsumptionTitanite = 7,
        ResourcesConsumptionUranium = 8,
        ResourcesConsumptionMoney = 9,

        DailyQuest = 10,

        InstantExternalBuilding = 19,
        InstantExternalBuildingForScrews = 20

    }
}
