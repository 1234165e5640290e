/*
 * Unseals an inventory item. Nothing changes before the server answers, because the contents are
 * unknown until then. Edit then updates the existing item in place from the object the server
 * returns.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Inventory.Commands
{
    /// <summary>
    /// Opens a sealed inventory item. Only the server knows what is inside, so the item changes
    /// when its answer comes.
    /// </summary>
    public class UnsealInventoryItemCmd : UserEditCmd<long, UnsealInventoryItemCmd.Output>
    {
        public UnsealInventoryItemCmd(long itemId)
        {
            Init("Inventory.UnsealItem", itemId);
        }

        protected override void Validate(UserReadGuard user, long itemId)
        {
            var item = user.Inventory.GetInventoryItem(itemId);
            if (item == null)
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Inventory item {0} not found", itemId);
            // Only a sealed item can be unsealed. This refusal carries no specific error code.
            if (!item.InventoryItemInfo.Sealed)
                throw new ClientLogicException("Inventory item {0} is not sealed", itemId);
        }

        protected override void Edit(UserEditGuard user, long itemId, Output output)
        {
            var item = user.Inventory.GetInventoryItem(itemId);
            // If the item or the returned object is missing, nothing is updated, yet the change
            // event is still queued.
            if (item != null && output.Item != null)
                item.Update(user, output.Item);
            user.Inventory.OnInventoryChanged.Enqueue();
        }

        public class Output
        {
            [Json("i")]
            public SceneObject Item;
        }
    }
}
