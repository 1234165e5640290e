/*
 * Moves several inventory items to new slots at once and can take the move back. PreEdit writes
 * the new slot ids and records each item's old one, and Undo writes back only what was recorded.
 */
using System.Collections.Generic;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Inventory.Commands
{
    /// <summary>
    /// Puts the listed inventory items into the given slots; items the player no longer has are
    /// passed over.
    /// </summary>
    public class ReorderInventoryCmd : UserEditCmd<ReorderInventoryCmd.Input, Void>
    {
        /// <summary>
        /// Holds the old slot of each moved item. It is nullable because an item may have had no
        /// slot, and Undo then restores null.
        /// </summary>
        private readonly Dictionary<long, int?> _prevSlotIds = new Dictionary<long, int?>();

        public ReorderInventoryCmd(Dictionary<long, int> slotIdByItemId)
        {
            Init("Inventory.Reorder", new Input { SlotIdByItemId = slotIdByItemId });
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            foreach (var pair in input.SlotIdByItemId)
            {
                var item = user.Inventory.GetInventoryItem(pair.Key);
                if (item == null)
                    continue;
                // Example: item 7 in slot 3 sent to slot 5 records item 7 with slot 3, so Undo
                // puts it back in slot 3.
                _prevSlotIds[pair.Key] = item.InventoryItemInfo.SlotId;
                item.InventoryItemInfo.SlotId = pair.Value;
            }
            user.Inventory.OnInventoryChanged.Enqueue();
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            foreach (var pair in _prevSlotIds)
            {
                // An item that is gone since PreEdit is skipped rather than failing the undo.
                var item = user.Inventory.GetInventoryItem(pair.Key);
                if (item != null)
                    item.InventoryItemInfo.SlotId = pair.Value;
            }
            user.Inventory.OnInventoryChanged.Enqueue();
            return false;
        }

        public class Input
        {
            [Json("s")]
            public Dictionary<long, int> SlotIdByItemId;
        }
    }
}
