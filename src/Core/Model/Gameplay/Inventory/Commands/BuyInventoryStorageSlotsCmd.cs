/*
 * Validate refuses the purchase unless inventory data exists and some slot is locked. Edit then
 * applies the account the server sends and unlocks each slot it lists.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Inventory.Commands
{
    /// <summary>
    /// Buys the locked storage slots. The price is the server's, so the slots open and the money
    /// goes when its answer comes.
    /// </summary>
    public class BuyInventoryStorageSlotsCmd : UserEditCmd<BuyInventoryStorageSlotsCmd.Output>
    {
        public BuyInventoryStorageSlotsCmd()
        {
            Init("Inventory.BuyStorageSlots");
        }

        protected override void Validate(UserReadGuard user)
        {
            if (!user.Inventory.HasData || !user.Inventory.HasLockedSlots())
                throw new ClientLogicException(ErrorCode.Inventory_CouldNotFindSlot, "No locked slots");
        }

        protected override void Edit(UserEditGuard user, Output output)
        {
            user.Resources.UpdateAccount(output.Account);
            // Ids the client does not know are skipped. With several ids, LastUnlockedSlotId ends
            // at the last known one in the server's list, e.g. 5, 6 and 7 leave 7.
            if (output.UnlockedSlotIds != null)
            {
                foreach (var slotId in output.UnlockedSlotIds)
                {
                    var slot = user.Inventory.GetSlot(slotId);
                    if (slot == null)
                        continue;
                    slot.Locked = false;
                    user.Inventory.LastUnlockedSlotId = slotId;
                }
            }
            // Raised even when no slot was unlocked.
            user.Inventory.OnInventoryChanged.Enqueue();
        }

        public class Output
        {
            [Json("a")]
            public UserAccount Account;

            [Json("s")]
            public List<int> UnlockedSlotIds;
        }
    }
}
