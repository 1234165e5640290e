/*
 * Black market categories. Every value is explicit, so member order does not decide the numbers.
 * Values are not contiguous, and several numbers are shared by two names.
 */
using JetBrains.Annotations;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket
{
    public enum Categories
    {
        UpgradeItems = 0,
        VipItems = 1,
        InventoryKeys = 2,
        Teleports = 3,
        GemChests = 4,
        GemRemovals = 5,

        /// <summary>
        /// [UsedImplicitly] keeps JetBrains analysis from reporting Skins as unused.
        /// </summary>
        [UsedImplicitly]
        Skins = 6,

        SpecialItems = 7,
        ProtoCrystals = 8,
        Artefacts = 9,
        Boosts = 10,
        MiscItems = 11,
        Hospital = 12,
        ResourceAcceleration = 13,
        UraniumKits = 14,
        TitaniteKits = 15,
        MoneyKits = 16,
        StrategyTroops = 17,
        AttackingTroops = 18,
        DefensiveTroops = 19,

        SpecialTroops = 45, //NOT REMOVE - it is old category, move to new enum cell manual

        /// <summary>
        /// Shares 59 with ActiveTemporyBreaker, and TechnicTroops shares 60 with
        /// ActiveVipActivators. Shared values compare equal, cannot both be case labels in one
        /// switch, and Enum.ToString may return either name.
        /// </summary>
        InfantryTroops = 59,
        TechnicTroops = 60,

        ActiveItems = 20,
        SectorItems = 22,
        ResourceItems = 23,

        /// <summary>
        /// Shares 57 with CrystalPack.
        /// </summary>
        ActiveTemporyWorker = 57,

        /// <summary>
        /// Shares 58 with EmitterBoosts.
        /// </summary>
        ActiveTemporyResearcher = 58,

        ActiveTemporyBreaker = 59,

        ActiveVipActivators = 60,

        ActiveAttackPowerBoost = 61,

        ActiveDefencePowerBoost = 62,

        ActiveSectorProtectionItems = 63,

        ActiveResourceAcceleration = 64,

        ActiveMoneyConsumption = 65,

        ActiveTitaniteBoost = 67,

        ActiveUraniumBoost = 68,

        ActiveMoneyBoost = 69,

        UnitsBoost = 21,

        ReturnArmyItem = 24,
        CancelUnit = 25,

        ConsumptionBoosts = 27,

        UnitTravelBoost = 51,

        CombatBoosts = 70,
        UnitsAutoHideItem = 28,
        ArmyPowerBoosts =29,

        SectorShield = 30,

        AdditionalRaidLocations = 52,

        TemporaryImprovements = 53,

        CrystalPack = 57,

        ResetDailyItem = 38,
        NewLocationsItem = 39,
        BlueLightItem = 41,

        ConstructionItems = 43,
        ConstructionBlocks = 44,

        AdditionalWorker = 46,
        MissionChest = 54,
        VipActivators = 55,
        VipPoints = 56,

        EmitterBoosts = 58,
    }
}
