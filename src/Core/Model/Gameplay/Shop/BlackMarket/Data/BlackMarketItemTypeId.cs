/*
 * Numeric ids for the kinds of items sold in the black market. Values run from 0 to 31 with 8 left
 * unassigned, and ItemsWithoutData sits at -1, outside that range.
 */
namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public enum BlackMarketItemTypeId
    {
        ResourceItems = 0,
        InventoryChestItems = 1,
        UpgradePackItems = 2,
        ResourceBoostItems = 3,
        ResourceConsumptionItems = 4,
        BoostItems = 5,
        GemChestItems = 6,
        GemRemovalItems = 7,
        /// <summary>
        /// No member has the value 8, so casting 8 to this enum gives a value with no name.
        /// </summary>
        VipActivatorItems = 9,
        VipPointItems = 10,
        UpdateSectorItems = 11,
        DiscardSkillItems = 12,
        AdditionalRobberyItems = 13,
        SlotActivatorItems = 14,
        ConstructionPointItems = 15,
        ConstructionWorkerItems = 16,
        InventoryKeyItems = 17,
        StaticBonusPackItems = 18,
        SectorTeleportItems = 19,
        InventoryItems = 20,
        CancelUnitItems = 21,
        ResetDailyItems = 22,
        EffectItems = 23,
        BluelightBonusItems = 24,
        AdditionalRaidLocationsItems = 25,
        AllianceCityTeleportItems = 26,
        ResercherItems = 27,
        ItemDestroyerItems = 28,
        TowerBoostItems = 29,
        VipItems = 30,
        MissionObeliskItems = 31,
        /// <summary>
        /// This member is declared last but is the smallest value, and it cannot collide with any
        /// non-negative id.
        /// </summary>
        ItemsWithoutData = -1,
    }
}
