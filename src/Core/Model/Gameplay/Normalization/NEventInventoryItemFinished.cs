/*
 * Finishes an inventory item's timed job, which is either destruction or an upgrade. It clears the
 * timers and queues the construction and level events. It then either removes the item and grants
 * dust or increments its level, sends the matching notification, and refreshes destroyers and
 * inventory listeners.
 */
using System;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;

namespace Assets.Core.Model.Gameplay.Normalization
{
    public class NEventInventoryItemFinished : NEvent
    {
        private readonly SceneObject _inventoryItem;

        public NEventInventoryItemFinished(SceneObject obj, DateTime finishTime) : base(finishTime)
        {
            _inventoryItem = obj;
        }

        protected override void PostProcess(UserEditGuard user, DateTime fromTime)
        {
            // An item without type or level info is left untouched; its timers are not cleared
            // either.
            if (_inventoryItem.Type == null || _inventoryItem.Type.InventoryItemInfo == null || _inventoryItem.Type.InventoryItemInfo.LevelInfos == null)
                return;

            _inventoryItem.ConstructionInfo.ConstructionStartTime = null;
            _inventoryItem.ConstructionInfo.ConstructionFinishTime = null;
            _inventoryItem.ConstructionInfo.InstantFinish = false;
            _inventoryItem.ConstructionInfo.Constructable.OnConstructionFinished.Enqueue();
            _inventoryItem.ConstructionInfo.Constructable.OnLevelChanged.Enqueue();

            //Destruction of item
            if (_inventoryItem.ConstructionInfo.IsDestruction)
            {
                // Dust is granted only if the removal succeeds, so a failed removal gives no dust.
                if (user.Inventory.TryRemoveInventoryItem(_inventoryItem.Id))
                {
                    var powderDustAmount = user.Inventory.GetPowderDustAmount(_inventoryItem);
                    user.Inventory.AddDust(powderDustAmount);
                }
            }
            //Upgrading item
            else
            {
                _inventoryItem.ConstructionInfo.Level++;
            }

            //Notifications
            if (_inventoryItem.ConstructionInfo.IsDestruction)
            {
                user.Notifications.InventoryDestroyed(_inventoryItem);
            }
            else
            {
                user.Notifications.InventoryUpgraded(_inventoryItem);
            }

            user.InventoryDestroyers.Update();
            user.Inventory.OnInventoryChanged.Enqueue();
        }
    }
}
