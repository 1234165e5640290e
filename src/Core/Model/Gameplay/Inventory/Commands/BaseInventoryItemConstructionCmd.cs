/*
 * Validate finds the item and the next level's info and stores both in fields. PreEdit then stamps
 * the start and finish times on the item locally, before the server answers. Undo clears those
 * times again. PreEdit and Undo read the fields and change the same item object, so both need
 * Validate to have run first. Subclasses choose only the server method and whether the work is
 * destruction.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Inventory.Commands
{
    /// <summary>
    /// Starts the timed work on an inventory item that NEventInventoryItemFinished completes:
    /// upgrading it to the next level or powdering it to dust. The times come from the next
    /// level's saleable info.
    /// </summary>
    public abstract class BaseInventoryItemConstructionCmd : UserEditCmd<long, Void>
    {
        /// <summary>
        /// Chooses the destruction time and flag over the construction ones.
        /// </summary>
        private readonly bool _isDestruction;

        protected SceneObject Item;
        protected SaleableLevelInfo NextLevelInfo;

        protected BaseInventoryItemConstructionCmd(string method, long itemId, bool isDestruction)
        {
            _isDestruction = isDestruction;
            Init(method, itemId);
        }

        protected override void Validate(UserReadGuard user, long itemId)
        {
            Item = user.Inventory.GetInventoryItem(itemId);
            if (Item == null)
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Inventory item {0} not found", itemId);
            // Sealed items and items with work already under way are refused, so one item never
            // has two timers.
            if (Item.InventoryItemInfo.Sealed || Item.ConstructionInfo.ConstructionFinishTime != null)
                throw new ClientLogicException(ErrorCode.Inventory_InventoryItemIsInProgress, "Inventory item {0} can not be changed now", itemId);
            // Upgrading and powdering both take their times from the next level, so an item at its
            // top level can do neither.
            NextLevelInfo = Item.Type.SaleableInfo.GetLevelInfo(Item.Level + 1);
            if (NextLevelInfo == null)
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "No level after {0}", Item.Level);
        }

        protected override void PreEdit(UserEditGuard user, long itemId)
        {
            // Timing starts at the user's normalization time, not the clock; e.g. 600 seconds from
            // 12:00 finish at 12:10.
            var start = user.Normalization.Time;
            var seconds = _isDestruction ? NextLevelInfo.DestructionSeconds : NextLevelInfo.ConstructionSeconds;
            Item.ConstructionInfo.IsDestruction = _isDestruction;
            Item.ConstructionInfo.ConstructionStartTime = start;
            Item.ConstructionInfo.ConstructionFinishTime = start.AddSeconds(seconds);
            Item.ConstructionInfo.Constructable.OnConstructionStarted.Enqueue();
            user.Inventory.OnInventoryChanged.Enqueue();
        }

        protected override bool Undo(UserEditGuard user, long itemId)
        {
            // Clears the flag and both times, and raises finished rather than started, so views
            // drop the timer.
            Item.ConstructionInfo.IsDestruction = false;
            Item.ConstructionInfo.ConstructionStartTime = null;
            Item.ConstructionInfo.ConstructionFinishTime = null;
            Item.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();
            user.Inventory.OnInventoryChanged.Enqueue();
            return false;
        }
    }
}
