/*
 * Throws away an inventory item on the client before the server answers. Validate finds the item
 * and keeps it, PreEdit removes it, and Undo hands that same kept object back to the inventory.
 * Both edit steps queue the inventory change event.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Inventory.Commands
{
    /// <summary>
    /// Throws an inventory item away, with what was known of it while sealed.
    /// </summary>
    public class RemoveInventoryItemCmd : UserEditCmd<long, Void>
    {
        private SceneObject _item;

        public RemoveInventoryItemCmd(long itemId)
        {
            Init("Inventory.RemoveItem", itemId);
        }

        protected override void Validate(UserReadGuard user, long itemId)
        {
            // The found object is kept in a field because Undo needs it after the item is gone
            // from the inventory.
            _item = user.Inventory.GetInventoryItem(itemId);
            if (_item == null)
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Inventory item {0} not found", itemId);
            // An item with a construction finish time still has work running, so it cannot be
            // thrown away until that work ends.
            if (_item.ConstructionInfo.ConstructionFinishTime != null)
                throw new ClientLogicException(ErrorCode.Inventory_InventoryItemIsInProgress, "Inventory item is in progress");
        }

        protected override void PreEdit(UserEditGuard user, long itemId)
        {
            user.Inventory.TryRemoveInventoryItem(itemId, true);
            user.Inventory.OnInventoryChanged.Enqueue();
        }

        protected override bool Undo(UserEditGuard user, long itemId)
        {
            user.Inventory.TryUndoInventoryItemRemove(_item);
            user.Inventory.OnInventoryChanged.Enqueue();
            return false;
        }
    }
}
