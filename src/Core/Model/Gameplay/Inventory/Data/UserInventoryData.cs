using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Json;

namespace Assets.Core.Model.Gameplay.Inventory.Data
{
    /// <summary>
    /// The hero's inventory: items and slots by id, what is known of sealed items, the dust from
    /// powdered items and the count of items given in all and on the day of LastGivenItemTime.
    /// </summary>
    public class UserInventoryData : IUpdatable<UserInventoryData>
    {
        [Json("it")]
        public Dictionary<long, SceneObject> InventoryItemsById = new Dictionary<long, SceneObject>();

        [Json("sl")]
        public Dictionary<int, UserInventorySlot> InventorySlotsById = new Dictionary<int, UserInventorySlot>();

        [Json("sd")]
        public Dictionary<long, SealedInventoryItemData> SealedItemDataById;

        [Json("u")]
        public int LastUnlockedSlotId;

        [Json("d")]
        public double DustAmount;

        [Json("n")]
        public long NextInventoryItemId;

        [Json("g")]
        public int GivenItemCount;

        [Json("gt")]
        public int GivenItemCountToday;

        [Json("lt")]
        public DateTime LastGivenItemTime;

        /// <summary>
        /// Items the client holds are updated in place, so references to them stay valid.
        /// </summary>
        public void Update(UserEditGuard user, UserInventoryData other)
        {
            LastUnlockedSlotId = other.LastUnlockedSlotId;
            DustAmount = other.DustAmount;
            NextInventoryItemId = other.NextInventoryItemId;
            GivenItemCount = other.GivenItemCount;
            GivenItemCountToday = other.GivenItemCountToday;
            LastGivenItemTime = other.LastGivenItemTime;
            InventorySlotsById = other.InventorySlotsById ?? new Dictionary<int, UserInventorySlot>();
            SealedItemDataById = other.SealedItemDataById;
            UpdatableUtils.UpdateAll(user, ref InventoryItemsById, other.InventoryItemsById, null, null, null);
            user.Inventory.OnInventoryChanged.Enqueue();
        }

        public int CalcHash()
        {
            var hash = LastUnlockedSlotId;
            hash = hash * 397 ^ DustAmount.GetHashCode();
            hash = hash * 397 ^ NextInventoryItemId.GetHashCode();
            hash = hash * 397 ^ GivenItemCount;
            hash = hash * 397 ^ GivenItemCountToday;
            hash = hash * 397 ^ LastGivenItemTime.GetHashCode();
            hash = hash * 397 ^ UpdatableUtils.CalcHash(InventoryItemsById, kvp => kvp.Key.GetHashCode() * 397 ^ kvp.Value.CalcHash());
            hash = hash * 397 ^ UpdatableUtils.CalcHash(InventorySlotsById, kvp => kvp.Key * 397 ^ kvp.Value.Locked.GetHashCode());
            return hash;
        }
    }
}
