/*
 * Slot kinds 0 to 2; Active = 0 is the default.
 */
namespace Assets.Core.Model.Gameplay.Inventory.Data
{
    public enum InventorySlotKind
    {
        Active = 0,
        Storage = 1,
        TempStorage = 2
    }
}
