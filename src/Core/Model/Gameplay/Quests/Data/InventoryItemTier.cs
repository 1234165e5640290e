/*
 * Four inventory item tiers, each fixed to an explicit value; the values are not consecutive.
 */
namespace Assets.Core.Model.Gameplay.Quests.Data
{
    public enum InventoryItemTier
    {
        Tier1 = 1058,
        Tier2 = 1062,
        Tier3 = 1065,
        Tier4 = 1070
    }
}
