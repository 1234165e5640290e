/*
 * Swaps the slots of two inventory items. Validate requires both items to exist. The swap is its
 * own inverse, so Undo runs it a second time to restore both slots.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Inventory.Commands
{
    /// <summary>
    /// Two inventory items trade slots.
    /// </summary>
    public class SwapInventoryItemsCmd : UserEditCmd<SwapInventoryItemsCmd.Input, Void>
    {
        /// <summary>
        /// The int ids are widened into the long fields of the input.
        /// </summary>
        public SwapInventoryItemsCmd(int firstItemId, int secondItemId)
        {
            Init("Inventory.SwapItems", new Input { FirstItemId = firstItemId, SecondItemId = secondItemId });
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            if (user.Inventory.GetInventoryItem(input.FirstItemId) == null || user.Inventory.GetInventoryItem(input.SecondItemId) == null)
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Inventory item not found");
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            Swap(user, input);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            Swap(user, input);
            return false;
        }

        /// <summary>
        /// Example: first in slot 2 and second in slot 4 become 4 and 2, and a second call makes
        /// them 2 and 4 again. Passing the same item twice leaves its slot unchanged. Both items
        /// are looked up again on each call rather than kept from Validate.
        /// </summary>
        private static void Swap(UserEditGuard user, Input input)
        {
            var first = user.Inventory.GetInventoryItem(input.FirstItemId).InventoryItemInfo;
            var second = user.Inventory.GetInventoryItem(input.SecondItemId).InventoryItemInfo;
            var slotId = first.SlotId;
            first.SlotId = second.SlotId;
            second.SlotId = slotId;
            user.Inventory.OnInventoryChanged.Enqueue();
        }

        public class Input
        {
            [Json("f")]
            public long FirstItemId;

            [Json("s")]
            public long SecondItemId;
        }
    }
}
