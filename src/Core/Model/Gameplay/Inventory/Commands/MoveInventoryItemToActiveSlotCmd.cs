namespace Assets.Core.Model.Gameplay.Inventory.Commands
{
    /// <summary>
    /// Moves an inventory item to an active slot, where it gives its bonuses.
    /// </summary>
    public class MoveInventoryItemToActiveSlotCmd : BaseMoveInventoryItemCmd
    {
        public MoveInventoryItemToActiveSlotCmd(long itemId, int slotId)
            : base("Inventory.MoveItemToActiveSlot", itemId, slotId)
        {
        }
    }
}
