namespace Assets.Core.Model.Gameplay.Inventory.Commands
{
    /// <summary>
    /// Moves an inventory item to a storage slot.
    /// </summary>
    public class MoveInventoryItemToStorageSlotCmd : BaseMoveInventoryItemCmd
    {
        public MoveInventoryItemToStorageSlotCmd(long itemId, int slotId)
            : base("Inventory.MoveItemToStorageSlot", itemId, slotId)
        {
        }
    }
}
