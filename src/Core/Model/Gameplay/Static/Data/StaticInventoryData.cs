/*
 * Holds inventory slot and item configuration and builds lookup tables from it. Cache rebuilds
 * every table on each call. From InventorySlots it builds slots by id and the list of active slot
 * ids. From the global StaticData.Current scene object types that carry inventory info, it builds
 * items by id and items grouped by group and rareness. GetSlot and both GetInventoryItem overloads
 * read those tables, so Cache should run first. GetSlots reads InventorySlots directly instead.
 * InventoryItemById is JSON-mapped, but Cache replaces it with the table it builds.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Inventory.Data;

namespace Assets.Core.Model.Gameplay.Static.Data
{
    public class StaticInventoryData
    {
        [Json.Json("is")]
        public List<InventorySlotInfo> InventorySlots;

        [Json.Json("ii")]
        public Dictionary<long, SceneObjectType> InventoryItemById;

        [Json.JsonSkip]
        public List<int> ActiveInventorySlotsIds;
        /// <summary>
        /// Two-level index from inventory group number, then rareness number, to the item types in
        /// that bucket, kept in StaticData order.
        /// </summary>
        private Dictionary<int, Dictionary<int, List<SceneObjectType>>> _itemTypeByGroupAndRareness;
        private Dictionary<long, InventorySlotInfo> _slotById;
        
        [Json.JsonSkip]
        public Dictionary<int, List<int>> AffectedTroopsGroupIdsByTier = new Dictionary<int, List<int>>
        {
            {1058, new List<int> {0}}, 
            {1062, new List<int> {0, 4}}, 
            {1065, new List<int> {0, 4, 2}}, 
            {1070, new List<int> {0, 4, 2, 6}}, 
        };

        public StaticInventoryData()
        {
        }

        public void Cache()
        {
            _slotById = new Dictionary<long, InventorySlotInfo>();
            InventoryItemById = new Dictionary<long, SceneObjectType>();
            _itemTypeByGroupAndRareness = new Dictionary<int, Dictionary<int, List<SceneObjectType>>>();
            ActiveInventorySlotsIds = new List<int>();
            foreach (var inventorySlot in InventorySlots)
            {
                // Dictionary.Add throws on a repeated slot id, so slot ids must be unique.
                _slotById.Add(inventorySlot.Id, inventorySlot);
                if (inventorySlot.IsActive())
                {
                    ActiveInventorySlotsIds.Add(inventorySlot.Id);
                }
            }
            foreach (var sceneObjectType in StaticData.Current.SceneObjectTypes.Where(sot => sot.InventoryItemInfo != null))
            {
                // Add throws if two inventory scene object types share an id.
                InventoryItemById.Add(sceneObjectType.Id, sceneObjectType);
                var group = (int)sceneObjectType.InventoryItemInfo.Group;
                var rareness = sceneObjectType.InventoryItemInfo.Rareness;

                // Three cases: an unseen group creates both levels, an unseen rareness in a known
                // group creates its list, otherwise the item is appended to the existing list.
                if (!_itemTypeByGroupAndRareness.ContainsKey(group))
                {
                    _itemTypeByGroupAndRareness.Add(group, new Dictionary<int, List<SceneObjectType>> {{(int) rareness, new List<SceneObjectType> {sceneObjectType}}});
                }
                else if (!_itemTypeByGroupAndRareness[group].ContainsKey((int) rareness))
                {
                    _itemTypeByGroupAndRareness[group].Add((int) rareness, new List<SceneObjectType> {sceneObjectType});
                }
                else
                {
                    _itemTypeByGroupAndRareness[group][(int) rareness].Add(sceneObjectType);
                }
            }
        }

        public InventorySlotInfo GetSlot(long id)
        {
            return _slotById.ContainsKey(id) ? _slotById[id] : null;
        }

        public List<InventorySlotInfo> GetSlots(InventorySlotKind kind)
        {
            var results = new List<InventorySlotInfo>();
            // Null InventorySlots yields an empty list instead of throwing.
            if (InventorySlots == null)
            {
                return results;
            }
            foreach (var inventorySlot in InventorySlots)
            {
                if (inventorySlot.Kind == kind)
                {
                    results.Add(inventorySlot);
                }
            }
            return results;
        }

        public SceneObjectType GetInventoryItem(InventoryItemGroup group, InventoryItemRareness rareness, int tier)
        {
            // Before Cache has run the index is null, and the method returns null rather than
            // throwing.
            if (_itemTypeByGroupAndRareness == null)
            {
                return null;
            }

            if (!_itemTypeByGroupAndRareness.ContainsKey((int) group) ||
                !_itemTypeByGroupAndRareness[(int) group].ContainsKey((int) rareness))
            {
                return null;
            }

            var result =
                _itemTypeByGroupAndRareness[(int) group][(int) rareness].FirstOrDefault(i => i.InventoryItemInfo.RequiredTier == tier);

            return result;
        }

        public SceneObjectType GetInventoryItem(long id)
        {
            // Reads the table rebuilt by Cache; before Cache it holds whatever JSON loaded.
            return InventoryItemById.ContainsKey(id) ? InventoryItemById[id] : null;
        }
    }
}
