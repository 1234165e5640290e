using System;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Normalization;

namespace Assets.Core.Model.Gameplay.Inventory
{
    /// <summary>
    /// Finishes inventory items' upgrades and powdering: the next event is the earliest item
    /// whose work ends by the given time.
    /// </summary>
    public class InventoryNormalizable : INormalizable
    {
        public static readonly InventoryNormalizable Instance = new InventoryNormalizable();

        private InventoryNormalizable()
        {
        }

        public INEvent GetNextEvent(UserEditGuard user, DateTime time)
        {
            var items = user.Inventory.Items;
            if (items == null)
                return null;

            SceneObject next = null;
            foreach (var item in items)
            {
                var finishTime = item.ConstructionInfo.ConstructionFinishTime;
                if (finishTime == null || finishTime.Value > time)
                    continue;
                next = item;
                time = finishTime.Value;
            }
            return next == null ? null : new NEventInventoryItemFinished(next, time);
        }
    }
}
