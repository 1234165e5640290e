/*
 * A writable view over a user's inventory data, adding setters and mutations on top of the
 * read-only base. Some write paths first create the inventory through TryInitialize: the slot id,
 * dust, item add and remove, and slots. The counter, next-id and last-given-time setters instead
 * drop the write silently when HasData is false. Both item-adding methods follow the same
 * sequence: take NextInventoryItemId as the new key, reset the daily counter on a date change,
 * bump the counters, store the item, then advance the id.
 */
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Inventory.Data;
using Assets.Core.Model.Gameplay.Static;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Core.Model.Gameplay.Inventory
{
    public class InventoryWrapper : InventoryWrapperReadOnly
    {
        public InventoryWrapper(Users.User user, Technologies.TechnologyWrapper technology)
            : base(user, technology)
        {
        }

        /// <summary>
        /// Setting this creates the inventory if needed, unlike the counter setters below.
        /// </summary>
        public new Int32 LastUnlockedSlotId
        {
            get { return base.LastUnlockedSlotId; }
            set
            {
                TryInitialize();
                Inventory.LastUnlockedSlotId = value;
            }
        }

        public new int InventoryItemsCountToday
        {
            get { return base.InventoryItemsCountToday; }
            set
            {
                // Without inventory data the write is discarded, not deferred.
                if (!HasData)
                {
                    return;
                }

                Inventory.GivenItemCountToday = value;
            }
        }

        public new int InventoryItemsCount
        {
            get { return base.InventoryItemsCount; }
            set
            {
                if (!HasData)
                {
                    return;
                }

                Inventory.GivenItemCount = value;
            }
        }

        public new long NextInventoryItemId
        {
            get { return base.NextInventoryItemId; }
            set
            {
                if (!HasData)
                {
                    return;
                }

                Inventory.NextInventoryItemId = value;
            }
        }

        public new DateTime LastGivenItemTime
        {
            get { return base.LastGivenItemTime; }
            set
            {
                if (!HasData)
                {
                    return;
                }

                Inventory.LastGivenItemTime = value;
            }
        }

        /// <summary>
        /// With removeSealedInfo, the sealed record is touched only when the item removal
        /// succeeded, because of the short-circuit &amp;&amp;. The result is then true only if both
        /// removals did. When SealedItemDataById is null, the result reflects the item removal
        /// alone.
        /// </summary>
        public Boolean TryRemoveInventoryItem(Int64 id, Boolean removeSealedInfo = false)
        {
            TryInitialize();

            var result = Inventory.InventoryItemsById.Remove(id);
            if (removeSealedInfo && Inventory.SealedItemDataById != null)
            {
                result = result && Inventory.SealedItemDataById.Remove(id);
            }

            return result;
        }

        /// <summary>
        /// Puts an item back under its own Id without touching the counters, NextInventoryItemId or
        /// sealed data. It returns false and keeps the existing entry if the id is already taken.
        /// </summary>
        public Boolean TryUndoInventoryItemRemove(SceneObject item)
        {
            TryInitialize();

            if (Inventory.InventoryItemsById.ContainsKey(item.Id))
            {
                return false;
            }

            Inventory.InventoryItemsById.Add(item.Id, item);

            return true;
        }

        /// <summary>
        /// Builds a chest item for the slot and registers it. The real rareness and the tier's
        /// affected troop groups go to SealedItemDataById, while the stored item has its type and
        /// bonuses zeroed.
        /// </summary>
        public long GiveInventoryChestItem(int tier, InventoryItemRareness rareness, int slotId)
        {
            var now = GameData.NormalizationTime;
            var level = GameData.Account.Level;

            var sceneObject = SceneObjectFactory.MakeInventoryChestItem(level, slotId, now, true);

            TryInitialize();

            // ToList gives the sealed record its own list of the tier's group ids.
            var affectedTroopGroupIds = StaticData.Current.InventoryData.AffectedTroopsGroupIdsByTier[tier].ToList();

            Inventory.SealedItemDataById = Inventory.SealedItemDataById ?? new Dictionary<long, SealedInventoryItemData>();
            // Keyed by the id the item receives just below; Dictionary.Add throws if that key
            // already exists.
            Inventory.SealedItemDataById.Add(Inventory.NextInventoryItemId, new SealedInventoryItemData(rareness, affectedTroopGroupIds));

            sceneObject.TypeId = 0;
            sceneObject.InventoryItemInfo.BaseAttackBonus = 0;
            sceneObject.InventoryItemInfo.BaseDefenseBonus = 0;
            sceneObject.Id = Inventory.NextInventoryItemId;

            var normalizationTime = GameData.NormalizationTime;
            // Example: last given at 23:50 yesterday and now 00:10 today, so the dates differ; the
            // counter goes to 0, then to 1 below.
            if (Inventory.LastGivenItemTime.Date != GameData.NormalizationTime.Date)
            {
                Inventory.GivenItemCountToday = 0;
            }

            Inventory.LastGivenItemTime = normalizationTime;
            Inventory.GivenItemCount += 1;
            Inventory.GivenItemCountToday += 1;
            Inventory.InventoryItemsById.Add(Inventory.NextInventoryItemId, sceneObject);
            // Advanced only after both dictionaries used the old value as key, so the next item
            // gets a fresh id.
            Inventory.NextInventoryItemId += 1;

            return sceneObject.Id;
        }

        /// <summary>
        /// Mutates the caller's item by overwriting its Id. A sealed item with hideSensitiveData
        /// true first has its rareness and affected groups copied to SealedItemDataById, and only
        /// then has its TypeId and bonuses zeroed. With hideSensitiveData false, a sealed item
        /// keeps its data and gets no sealed record.
        /// </summary>
        public Int64 AddInventoryItem(SceneObject item, Boolean hideSensitiveData = true)
        {
            TryInitialize();

            if (item.InventoryItemInfo.Sealed)
            {
                if (hideSensitiveData)
                {
                    Inventory.SealedItemDataById = Inventory.SealedItemDataById ?? new Dictionary<long, SealedInventoryItemData>();
                    Inventory.SealedItemDataById.Add(Inventory.NextInventoryItemId, new SealedInventoryItemData(item.Type.InventoryItemInfo.Rareness, item.Type.InventoryItemInfo.AffectedTroopsGroups));

                    item.TypeId = 0;
                    item.InventoryItemInfo.BaseAttackBonus = 0;
                    item.InventoryItemInfo.BaseDefenseBonus = 0;
                }
            }

            item.Id = Inventory.NextInventoryItemId;

            var normalizationTime = GameData.NormalizationTime;
            if (Inventory.LastGivenItemTime.Date != GameData.NormalizationTime.Date)
            {
                Inventory.GivenItemCountToday = 0;
            }

            Inventory.LastGivenItemTime = normalizationTime;
            Inventory.GivenItemCount += 1;
            Inventory.GivenItemCountToday += 1;
            Inventory.InventoryItemsById.Add(Inventory.NextInventoryItemId, item);
            Inventory.NextInventoryItemId += 1;

            return item.Id;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate slot id. Each unlocked slot added overwrites
        /// LastUnlockedSlotId, so the last one added wins regardless of id order.
        /// </summary>
        public void AddSlot(UserInventorySlot slot)
        {
            TryInitialize();

            Inventory.InventorySlotsById.Add(slot.Id, slot);

            if (!slot.Locked)
            {
                Inventory.LastUnlockedSlotId = slot.Id;
            }
        }

        public new double DustAmount
        {
            get { return base.DustAmount; }
            set
            {
                TryInitialize();
                Inventory.DustAmount = value;
            }
        }

        public void AddDust(Double amount)
        {
            TryInitialize();
            Inventory.DustAmount += amount;
        }

        public void SubtractDust(Double amount)
        {
            TryInitialize();
            Inventory.DustAmount -= amount;
        }

        /// <summary>
        /// Returns true only when it had to create the inventory; with data present it changes
        /// nothing. Callers here ignore the result.
        /// </summary>
        private Boolean TryInitialize()
        {
            if (HasData)
            {
                return false;
            }

            var inventory = new UserInventoryData
            {
                InventoryItemsById = new Dictionary<long, SceneObject>(),
                InventorySlotsById = new Dictionary<int, UserInventorySlot>(),
            };

            Inventory = inventory;

            return true;
        }
    }
}
