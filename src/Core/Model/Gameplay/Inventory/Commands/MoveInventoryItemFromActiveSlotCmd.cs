namespace Assets.Core.Model.Gameplay.Inventory.Commands
{
    /// <summary>
    /// Moves an inventory item to a storage slot from an active one.
    /// </summary>
    public class MoveInventoryItemFromActiveSlotCmd : BaseMoveInventoryItemCmd
    {
        public MoveInventoryItemFromActiveSlotCmd(long itemId, int slotId)
            : base("Inventory.MoveItemFromActiveSlot", itemId, slotId)
        {
        }
    }
}
