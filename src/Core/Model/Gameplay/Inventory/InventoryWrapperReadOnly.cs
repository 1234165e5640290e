/*
 * Answers read-only questions about a user's inventory: item and slot lookups, free-slot searches,
 * dust amounts, and attack and defense bonuses from placed items. Instance members read the
 * inventory through the Inventory property on every call, so they always see the current
 * GameData.InventoryData. Static overloads take an explicit UserInventoryData, so an inventory
 * other than the wrapped one can be queried. Slot kinds, groups and prices come from
 * StaticData.Current.InventoryData, while lock state and item-to-slot placement come from the
 * per-user dictionaries. The scalar properties fall back to 0 or DateTime.MinValue without data,
 * but several methods read Inventory directly and expect it to be present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Inventory.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Technologies;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Gameplay.Inventory;
using Object = UnityEngine.Object;


namespace Assets.Core.Model.Gameplay.Inventory
{
	/// <summary>
	/// Abstract, so it is only used through a derived type; the constructor stores the user's game
	/// data and the technology wrapper that GetPowderDustAmount uses.
	/// </summary>
	public abstract class InventoryWrapperReadOnly
	{
		public UserEvent OnInventoryChanged = new UserEvent("InventoryWrapper.OnChanged");

		protected UserGameData GameData;
		protected TechnologyWrapper Technology;

		protected InventoryWrapperReadOnly(User user, TechnologyWrapper technology)
		{
			GameData = user.GameData.MustBeUpdatable();
			Technology = technology;
		}

		/// <summary>
		/// Reads and writes go through GameData on every access, so assigning new inventory data
		/// there is seen by every member of this class.
		/// </summary>
		protected UserInventoryData Inventory
		{
			get { return GameData.InventoryData; }
			set { GameData.InventoryData = value; }
		}

		public bool HasData {
			get {
				return Inventory != null;
			}
		}

		public int LastUnlockedSlotId {
			get { return HasData ? Inventory.LastUnlockedSlotId : 0; }
		}

		public double DustAmount {
			get { return HasData ? Inventory.DustAmount : 0; }
		}

		public int InventoryItemsCountToday
		{
			get { return HasData ? Inventory.GivenItemCountToday : 0; }
		}

		public int InventoryItemsCount
		{
			get { return HasData ? Inventory.GivenItemCount : 0; }
		}

		public long NextInventoryItemId
		{
			get { return HasData ? Inventory.NextInventoryItemId : 0; }
		}

		public DateTime LastGivenItemTime
		{
			get {
				return HasData ? Inventory.LastGivenItemTime : DateTime.MinValue;
			}
		}

		public IEnumerable<SceneObject> Items {
			get {
				// Gives null rather than an empty sequence when there is no data, so callers must
				// check before enumerating.
				return HasData ? Inventory.InventoryItemsById.Values : null;
			}
		}

		public SealedInventoryItemData GetSealedDataById(long id)
		{
			return GetSealedDataById(id, Inventory);
		}

		/// <summary>
		/// Returns null when the id has no sealed data; inventoryData itself must not be null.
		/// </summary>
		public SealedInventoryItemData GetSealedDataById(long id, UserInventoryData inventoryData)
		{
			return inventoryData.SealedItemDataById.ContainsKey(id)
				? inventoryData.SealedItemDataById[id]
				: null;
		}

		/// <summary>
		/// Walks the user's slots in dictionary order and returns the first one that is not
		/// excluded, not locked, known to static data as Storage, and holds no item. A null
		/// exception list means nothing is excluded; null is returned when no slot qualifies.
		/// </summary>
		public UserInventorySlot GetNextUnlockedStorageSlotExcept(List<int> exceptSlotsIds)
		{
			foreach (var pair in Inventory.InventorySlotsById) {
				var id = pair.Key;
				if (exceptSlotsIds != null && exceptSlotsIds.Contains(id)) {
					continue;
				}

				var slot = pair.Value;
				if (slot.Locked) {
					continue;
				}

				var slotInfo = StaticData.Current.InventoryData.GetSlot(slot.Id);
				if (slotInfo == null || slotInfo.Kind != InventorySlotKind.Storage) {
					continue;
				}

				if (IsSlotFree(id)) {
					return slot;
				}
			}

			return null;
		}

		/// <summary>
		/// Collects items in active static slots whose group matches the given item's group. Among
		/// them it prefers items with the same bonus type, lowest Rareness first; if none match,
		/// the first collected item wins. Example: a same-group attack item of rareness 2 and a
		/// defense item, queried with an attack item, returns the rareness 2 item. The given item
		/// must have InventoryItemInfo.
		/// </summary>
		public long? GetSameGroupActiveItemId(SceneObject item)
		{
			if (Items == null) {
				return null;
			}

			var itemsList = new List<SceneObject>();

			foreach (var slotInfo in StaticData.Current.InventoryData.InventorySlots) {
				if (!slotInfo.IsActive()) {
					continue;
				}
				var soItem = GetInventoryItemBySlotId(slotInfo.Id);
				if (soItem == null ||
					soItem.Type.InventoryItemInfo == null ||
					soItem.Type.InventoryItemInfo.Group != item.Type.InventoryItemInfo.Group) {
					continue;
				}
				itemsList.Add(soItem);
			}
			if (itemsList.Count == 0) {
				return null;
			}
			var sortedItemsList = itemsList.Where(i => IsEqualBonusType(i.Type.InventoryItemInfo, item.Type.InventoryItemInfo))
				.OrderBy(i => i.Type.InventoryItemInfo.Rareness).ToList();
			return sortedItemsList.Count > 0 ? sortedItemsList.First().Id : itemsList.First().Id;
		}

		/// <summary>
		/// Types match when both have a positive minimum attack bonus or both a positive minimum
		/// defense bonus. Example: attack 5 and defense 0 against attack 0 and defense 3 gives
		/// false.
		/// </summary>
		public bool IsEqualBonusType(InventoryItemTypeInfo first, InventoryItemTypeInfo second)
		{
			return first.MinBaseAttackBonus > 0 && second.MinBaseAttackBonus > 0 ||
			       first.MinBaseDefenseBonus > 0 && second.MinBaseDefenseBonus > 0;
		}

		public SceneObject GetInventoryItem(long id)
		{
			return GetInventoryItem(id, Inventory);
		}

		public static SceneObject GetInventoryItem(long id, UserInventoryData inventoryData)
		{
			if (inventoryData == null) {
				return null;
			}

			SceneObject item;
			inventoryData.InventoryItemsById.TryGetValue(id, out item);
			return item;
		}

		/// <summary>
		/// Returns the first item whose construction is in progress and is not a destruction;
		/// destruction in progress is what the powdering methods look for instead.
		/// </summary>
		public SceneObject GetUpgradingInventoryItem()
		{
			if (Inventory == null) {
				return null;
			}

			foreach (var pair in Inventory.InventoryItemsById) {
				var item = pair.Value;
				if (item == null) {
					continue;
				}

				if (item.ConstructionInfo != null && item.ConstructionInfo.IsInProgress && !item.ConstructionInfo.IsDestruction) {
					return item;
				}
			}

			return null;
		}

		public SceneObject GetPowderingInventoryItem()
		{
			return GetPowderingInventoryItems().FirstOrDefault();
		}

		/// <summary>
		/// The query is lazy, so it reflects the dictionary at the time it is enumerated, not when
		/// this method returns.
		/// </summary>
		public IEnumerable<SceneObject> GetPowderingInventoryItems()
		{
			if (Inventory == null) {
				return null;
			}
			return Inventory.InventoryItemsById
				.Select(kvp => kvp.Value)
				.Where(item => item != null)
				.Where(item => item.ConstructionInfo != null && item.ConstructionInfo.IsInProgress && item.ConstructionInfo.IsDestruction);
		}

		public SceneObject GetInventoryItemBySlotId(int slotId)
		{
			return GetInventoryItemBySlotId(slotId, Inventory);
		}

		public SceneObject GetInventoryItemBySlotId(int slotId, UserInventoryData inventoryData)
		{
			if (inventoryData == null) {
				return null;
			}

			// When no pair matches, FirstOrDefault yields a default pair whose Value is null.
			// Items sitting in an expired temporary slot are treated as absent.
			return inventoryData.InventoryItemsById.FirstOrDefault(kvp => kvp.Value.InventoryItemInfo.SlotId == slotId && kvp.Value.InventoryItemInfo.SlotId != null && !ItemExpired(kvp.Value, kvp.Value.InventoryItemInfo.SlotId.Value)).Value;
		}

		/// <summary>
		/// Only TempStorage slots expire. The end time is IssueTime plus the configured
		/// StorageTime, and the item counts as expired once that is not after
		/// GameData.NormalizationTime. Example: issued 10:00 with a 2 hour storage time and
		/// normalization time 12:00 gives 0 seconds, so it is expired. The static slot for slotId
		/// must exist.
		/// </summary>
		private bool ItemExpired(SceneObject so, int slotId)
		{
			var slotInfo = StaticData.Current.InventoryData.GetSlot(slotId);
			if (slotInfo.Kind != InventorySlotKind.TempStorage) {
				return false;
			}
			var storageTime = AppModel.Settings.Features.Inventory.StorageTime;
			var endTime = so.InventoryItemInfo.IssueTime.Add(storageTime);

			return (endTime - GameData.NormalizationTime).TotalSeconds <= 0;
		}

		/// <summary>
		/// Counts unexpired items in temporary slots, capped at the number of temporary slots in
		/// static data. Example: 5 live items and 3 temp slots return 3.
		/// </summary>
		public int GetTemporaryItemQuantity()
		{
			if (Inventory == null || Inventory.InventoryItemsById == null) {
				return 0;
			}

			var count = Inventory.InventoryItemsById.Count(
				kvp => kvp.Value.InventoryItemInfo.SlotId != null 
				&& StaticData.Current.InventoryData.GetSlot(kvp.Value.InventoryItemInfo.SlotId.Value).Kind == InventorySlotKind.TempStorage
				&& !ItemExpired(kvp.Value, kvp.Value.InventoryItemInfo.SlotId.Value)
			);
			var maxTemp = StaticData.Current.InventoryData.InventorySlots.Count(
				s => s.Kind == InventorySlotKind.TempStorage
			);
			return count > maxTemp ? maxTemp : count;
		}

		/// <summary>
		/// Unlike the temporary count, there is no expiry check and no cap here.
		/// </summary>
		public int GetStorageItemQuantity()
		{
			if (Inventory == null || Inventory.InventoryItemsById == null) {
				return 0;
			}

			return Inventory.InventoryItemsById.Count(
				kvp => kvp.Value.InventoryItemInfo.SlotId != null
				&& StaticData.Current.InventoryData.GetSlot(kvp.Value.InventoryItemInfo.SlotId.Value).Kind == InventorySlotKind.Storage
			);
		}

		/// <summary>
		/// Returns the first of the user's slots that accepts the item's group and holds no item,
		/// or null when any data is missing, the item is unknown or has no InventoryItemInfo. Lock
		/// state is not consulted here.
		/// </summary>
		public UserInventorySlot GetActiveSlot(long itemId)
		{
			if (!HasData || Inventory.InventoryItemsById == null || Inventory.InventorySlotsById == null 
				|| StaticData.Current.InventoryData == null || StaticData.Current.InventoryData.InventorySlots == null)
			{
				return null;
			}

			SceneObject soItem;
			if (!Inventory.InventoryItemsById.TryGetValue(itemId, out soItem)) {
				return null;
			}

			if (soItem.Type.InventoryItemInfo == null) {
				return null;
			}

			var group = soItem.Type.InventoryItemInfo.Group;
			var slotList = StaticData.Current.InventoryData.InventorySlots
				.Where(slot => slot.InventoryItemGroups != null && slot.InventoryItemGroups.Contains((int)group))
				.Select(slot => slot.Id)
				.ToList();
			foreach (var inventorySlot in StaticData.Current.InventoryData.InventorySlots) {
				if (inventorySlot.InventoryItemGroups != null 
					&& inventorySlot.InventoryItemGroups.Contains((int)group)) {
					slotList.Add(inventorySlot.Id);
				}
			}
			// Keeps the user's slots in dictionary order, filtered to the ids collected above.
			var activeSlotsList = new List<KeyValuePair<int, UserInventorySlot>>();
			foreach (var pair in Inventory.InventorySlotsById) {
				if (slotList.Contains(pair.Key))
				{
					activeSlotsList.Add(pair);
				}
			}

			// For each candidate slot, every item is scanned; any item whose SlotId equals the
			// slot's Id marks it occupied.
			foreach (var pair in activeSlotsList) {
				var isSlotFree = true;
				foreach (var invItem in Inventory.InventoryItemsById)
				{
					if (invItem.Value.InventoryItemInfo.SlotId != null && invItem.Value.InventoryItemInfo.SlotId.Value == pair.Value.Id)
					{
						isSlotFree = false;
					}
				}
				if (isSlotFree) {
					return pair.Value;
				}
			}

			return null;
		}

		/// <summary>
		/// Walks static Storage slots in static order and returns the first id that no item
		/// occupies and whose user slot is unlocked. A user slot must exist for each such id, and
		/// Items must not be null.
		/// </summary>
		public int? GetFreeStorageSlotId()
		{
			foreach (var staticSlot in StaticData.Current.InventoryData.InventorySlots.Where(s => s.Kind == InventorySlotKind.Storage)) {
				if (
					!Items
						.Any(i => i.InventoryItemInfo.SlotId != null && i.InventoryItemInfo.SlotId.Value == staticSlot.Id) && !GetSlot(staticSlot.Id).Locked) {
					return staticSlot.Id;
				}
			}
			return null;
		}

		public bool HasLockedSlots()
		{
			return Inventory.InventorySlotsById.Any(s => s.Value.Locked);
		}

		/// <summary>
		/// Items without a slot never match the comparison. Expired temporary items still occupy
		/// their slot here, unlike in GetInventoryItemBySlotId.
		/// </summary>
		public bool IsSlotFree(long slotId)
		{
			foreach (var pair in Inventory.InventoryItemsById) {
				var item = pair.Value;
				if (item.InventoryItemInfo.SlotId != slotId) {
					continue;
				}

				if (item.InventoryItemInfo.SlotId != null) {
					return false;
				}
			}

			return true;
		}

		public UserInventorySlot GetSlot(int id)
		{
			if (!HasData) {
				return null;
			}

			UserInventorySlot slot;
			Inventory.InventorySlotsById.TryGetValue(id, out slot);
			return slot;
		}

		/// <summary>
		/// Tolerates null inventory data or a null slot dictionary by returning null.
		/// </summary>
		public static UserInventorySlot GetSlot(int id, UserInventoryData inventoryData)
		{
			if (inventoryData == null || inventoryData.InventorySlotsById == null) {
				return null;
			}

			UserInventorySlot slot;
			inventoryData.InventorySlotsById.TryGetValue(id, out slot);
			return slot;
		}

		public UserInventorySlot GetSlotByInventoryItemId(long itemId)
		{
			return GetSlotByInventoryItemId(itemId, Inventory);
		}

		/// <summary>
		/// Follows item id to the item, then its SlotId, then the user slot, and returns null at
		/// the first missing link.
		/// </summary>
		public static UserInventorySlot GetSlotByInventoryItemId(long itemId, UserInventoryData inventoryData)
		{
			if (inventoryData == null) {
				return null;
			}

			var item = GetInventoryItem(itemId, inventoryData);
			if (item == null) {
				return null;
			}

			var id = item.InventoryItemInfo.SlotId;
			if (id == null) {
				return null;
			}

			return GetSlot(id.Value, inventoryData);
		}

		/// <summary>
		/// Sums the prices of the next PurchaseStorageSlotCount slots after LastUnlockedSlotId,
		/// which relies on slot ids following one another. Example: last unlocked 4 and count 2
		/// price slots 5 and 6. If either is missing or already unlocked, null is returned rather
		/// than a partial price.
		/// </summary>
		public Resources GetLockedSlotsPrice()
		{
			var price = new Resources();

			var count = AppModel.Settings.Features.Inventory.PurchaseStorageSlotCount;
			var slotId = LastUnlockedSlotId;
			for (var i = 0; i < count; i++) {
				var slot = GetSlot(++slotId);
				if (slot == null || !slot.Locked) {
					return null;
				}

				var slotInfo = StaticData.Current.InventoryData.GetSlot(slot.Id);
				price.Add(slotInfo.Price);
			}

			return price;
		}

		/// <summary>
		/// Uses the level info for the level after the current one and scales it by the technology
		/// dust coefficient when the type has a RequiredTier. Example: PowderDustAmount 100 with a
		/// coefficient of 1.2 gives 120.
		/// </summary>
		public double GetPowderDustAmount(SceneObject inventoryItem)
		{
			var newLevel = inventoryItem.ConstructionInfo.Level + 1;
			var type = inventoryItem.Type;
			var levelInfo = type.InventoryItemInfo.GetLevelInfo<InventoryItemLevelInfo>(newLevel);
			var dustCoeff = 1d;
			if (type.InventoryItemInfo.RequiredTier != null)
			{
				dustCoeff = Technology.GetDustBonusCoeff(type.InventoryItemInfo.RequiredTier.Value);
			}
			return levelInfo.PowderDustAmount * dustCoeff;
		}

		/// <summary>
		/// Having exactly the amount counts as enough.
		/// </summary>
		public bool IsEnoughDust(double amount)
		{
			return Inventory.DustAmount - amount >= 0;
		}

		public double GetAttackPowerBonus(int troopsTypeId)
		{
			var powerBonus = GetPowerBonus(troopsTypeId);
			if (powerBonus == null) {
				return 0;
			}

			return powerBonus.AttackBonus;
		}

		public double GetDefensePowerBonus(int troopsTypeId)
		{
			var powerBonus = GetPowerBonus(troopsTypeId);
			if (powerBonus == null) {
				return 0;
			}

			return powerBonus.DefenseBonus;
		}

		/// <summary>
		/// Adds the bonuses of unsealed items that affect this troop type and sit in a TempStorage
		/// slot. Returns null only when data is missing; otherwise the result may be all zero. The
		/// attack and defense getters above turn null into 0.
		/// </summary>
		public PowerBonus GetPowerBonus(int troopsTypeId)
		{
			if (!HasData || StaticData.Current.InventoryData == null) {
				return null;
			}

			var powerBonus = new PowerBonus();

			foreach (var item in Inventory.InventoryItemsById.Values) {
				if (item.InventoryItemInfo.Sealed) {
					continue;
				}

				var type = item.Type;
				if (type.InventoryItemInfo.AffectedTroopsTypeIds == null || !type.InventoryItemInfo.AffectedTroopsTypeIds.Contains(troopsTypeId)) {
					continue;
				}

				var slot = GetSlotByInventoryItemId(item.Id);
				if (slot == null) {
					continue;
				}
				var slotInfo = StaticData.Current.InventoryData.GetSlot(slot.Id);
				if (slotInfo == null) {
					continue;
				}
				if (slotInfo.Kind != InventorySlotKind.TempStorage) {
					continue; // only temp inventory items give bonus for TroopsFormation
				}

				var itemBonus = GetInventoryItemPowerBonus(item, null);

				powerBonus.AttackBonus += itemBonus.AttackBonus;
				powerBonus.DefenseBonus += itemBonus.DefenseBonus;
			}

			return powerBonus;
		}

		/// <summary>
		/// Returns an empty bonus, not null, when data is missing. For the current user an item
		/// must sit in a TempStorage slot; for another user its SlotId must be among the static
		/// active slot ids.
		/// </summary>
		public static PowerBonus GetPowerBonusByGroup(TroopsGroupId troopsGroupId, UserInventoryData inventoryData, bool isCurrentUser)
		{
			var powerBonus = new PowerBonus();
			if (inventoryData == null || StaticData.Current.InventoryData == null) {
				return powerBonus;
			}

			foreach (var item in inventoryData.InventoryItemsById.Values) {
				if (item.InventoryItemInfo.Sealed) {
					continue;
				}

				if (isCurrentUser) {
					var slot = GetSlotByInventoryItemId(item.Id, inventoryData);
					if (slot == null) {
						continue;
					}
					var slotInfo = StaticData.Current.InventoryData.GetSlot(slot.Id);
					if (slotInfo == null || slotInfo.Kind != InventorySlotKind.TempStorage) {
						continue; // only temp inventory items give bonus for TroopsFormation
					}
				} else {
					if (item.InventoryItemInfo.SlotId == null || !StaticData.Current.InventoryData.ActiveInventorySlotsIds.Contains(item.InventoryItemInfo.SlotId.Value)) {
						continue;
					}
				}
				var type = item.Type;
				if (type.InventoryItemInfo.AffectedTroopsTypeIds == null) {
					continue;
				}
				// The break counts an item only once, even if several of its affected troop types
				// belong to the group.
				foreach (var troopsTypeId in type.InventoryItemInfo.AffectedTroopsTypeIds) {
					var troopsType = StaticData.GetObjectType(troopsTypeId);
					if (troopsType == null || troopsType.TroopsInfo.GroupId != troopsGroupId) {
						continue;
					}

					var itemBonus = GetInventoryItemPowerBonus(item, null);

					powerBonus.AttackBonus += itemBonus.AttackBonus;
					powerBonus.DefenseBonus += itemBonus.DefenseBonus;
					break;
				}
			}

			return powerBonus;
		}

		public PowerBonus GetPowerBonusByGroup(TroopsGroupId troopsGroupId)
		{
			return GetPowerBonusByGroup(troopsGroupId, Inventory, true);
		}

		/// <summary>
		/// Adds the item's base bonuses and then the type's level bonuses for every level from 0
		/// through the chosen level inclusive. Example: level 2 adds LevelInfos 0, 1 and 2. A null
		/// level uses item.Level, and LevelInfos must hold at least that level plus one entries.
		/// </summary>
		public static PowerBonus GetInventoryItemPowerBonus(SceneObject item, int? level)
		{
			var powerBonus = new PowerBonus();

			powerBonus.AttackBonus += item.InventoryItemInfo.BaseAttackBonus;
			powerBonus.DefenseBonus += item.InventoryItemInfo.BaseDefenseBonus;

			var lastLevel = level != null ? level.Value : item.Level;
			for (var i = 0; i <= lastLevel; i++)
			{
				powerBonus.AttackBonus += item.Type.InventoryItemInfo.LevelInfos[i].AttackBonus;
				powerBonus.DefenseBonus += item.Type.InventoryItemInfo.LevelInfos[i].DefenseBonus;
			}

			return powerBonus;
		}
	}
}
