/*
 * Validate checks that the item exists and that the target slot exists, is unlocked and is free.
 * PreEdit then moves the item at once and remembers its old slot, and Undo puts the item back
 * there. Subclasses choose only the server method, so moves in both directions share these checks.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Inventory.Commands
{
    /// <summary>
    /// Puts an inventory item into a free slot of the player's at once; the slot it left is
    /// given back if the server refuses.
    /// </summary>
    public abstract class BaseMoveInventoryItemCmd : UserEditCmd<BaseMoveInventoryItemCmd.Input, Void>
    {
        /// <summary>
        /// Set by PreEdit; it may be null when the item had no slot, and Undo restores that null as
        /// well.
        /// </summary>
        private int? _prevSlotId;

        protected BaseMoveInventoryItemCmd(string method, long itemId, int slotId)
        {
            Init(method, new Input { ItemId = itemId, SlotId = slotId });
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            var item = user.Inventory.GetInventoryItem(input.ItemId);
            if (item == null)
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Inventory item {0} not found", input.ItemId);
            var slot = user.Inventory.GetSlot(input.SlotId);
            if (slot == null || slot.Locked || !user.Inventory.IsSlotFree(input.SlotId))
                throw new ClientLogicException(ErrorCode.Inventory_CouldNotFindSlot, "Slot {0} is not free", input.SlotId);
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            var item = user.Inventory.GetInventoryItem(input.ItemId);
            // Saved before it is overwritten, so Undo can return the item to it.
            _prevSlotId = item.InventoryItemInfo.SlotId;
            item.InventoryItemInfo.SlotId = input.SlotId;
            user.Inventory.OnInventoryChanged.Enqueue();
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            var item = user.Inventory.GetInventoryItem(input.ItemId);
            // If the item is gone by the time of the undo, only the change event is raised.
            if (item != null)
                item.InventoryItemInfo.SlotId = _prevSlotId;
            user.Inventory.OnInventoryChanged.Enqueue();
            return false;
        }

        public class Input
        {
            [Json("i")]
            public long ItemId;

            [Json("s")]
            public int SlotId;
        }
    }
}
