/*
 * Builds the black market lists and per-category counts for one user from the static catalog of
 * items grouped by type. Most getters go through DefaultGetter into GetMergedItems. GetMergedItems
 * merges catalog items that share a key into one sorted Parameters entry, adds up how many of them
 * the user holds, and drops entries that have no usable item. Some getters build their entries
 * directly from the catalog instead. These are resource acceleration, mission chests, blue light,
 * VIP items, skill discard and resource kits. Feature flags and user data such as map position or
 * VIP level can empty a list before any catalog item is read.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Shop;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Mobile.ViewModel.Base.Helpers;

#endregion

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket
{
	public static class BlackMarketItemsProvider
	{
		/// <summary>
		/// Selects which catalog entries a getter returns. AllItems adds no price or ownership gate
		/// of its own, BuyableItems generally requires a price, and OwnItemsOnly keeps only held
		/// items and marks their entries as owned.
		/// </summary>
		public enum State
		{
			AllItems,
			BuyableItems,
			OwnItemsOnly
		}

		/// <summary>
		/// Indexes the static per-type table by the enum's integer value and returns the catalog
		/// list itself, unfiltered by user.
		/// </summary>
		public static IEnumerable<BlackMarketItem> ItemsByType(
			BlackMarketItemTypeId           type)
		{
			return StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[(int)type];
		}

		public static int ItemsCountByCategorie(Categories categories)
		{
			int itemsCountCategories;

			// The count is taken inside the using block because the getters return lazily
			// evaluated sequences, so Sum has to enumerate them while the user read is still open.
			using (UserReadGuard realUser = AppModel.ReadUserOrUseCurrent())
			{
				itemsCountCategories = ItemsCountByCategorie(realUser, categories);
			}

			return itemsCountCategories;
		}

		/// <summary>
		/// Every branch counts only held items. Each branch sums the Count of one or more
		/// OwnItemsOnly lists, and categories that cover several item kinds add their sources
		/// together.
		/// </summary>
		public static int ItemsCountByCategorie(UserReadGuard user, Categories categories)
		{
			switch (categories)
			{
			case Categories.ArmyPowerBoosts:
				// With every power bonus flag off, the id array is empty and this category counts
				// zero.
				return GetItemsCountCategories(GetEffectItems(user, State.OwnItemsOnly, 
				    ids: GetIncreasePowerIds()));
			case Categories.UnitsBoost:
				// Troop speed boosts and unit cancel items are counted together here, and each of
				// them is also counted alone under its own category below.
				return GetItemsCountCategories(GetSendTroopsBoostItems(user, State.OwnItemsOnly))
				       + GetItemsCountCategories(
				           GetCancelUnitItems(user, State.OwnItemsOnly));
			case Categories.ConsumptionBoosts:
				return GetItemsCountCategories(GetConsumptionBoostItems(user, State.OwnItemsOnly));
			case Categories.UnitTravelBoost:
				return
				    GetItemsCountCategories(
				        GetSendTroopsBoostItems(user, State.OwnItemsOnly));
			case Categories.CancelUnit:
				return GetItemsCountCategories(GetCancelUnitItems(user, State.OwnItemsOnly));
			case Categories.CombatBoosts:
				// This is the same effect query as ArmyPowerBoosts, with the price requirement
				// passed explicitly, plus unit cancel items.
				return GetItemsCountCategories(
				           GetEffectItems(user, State.OwnItemsOnly, null, true,
				           GetIncreasePowerIds())) +
				       GetItemsCountCategories(
				           GetCancelUnitItems(user, State.OwnItemsOnly));
			case Categories.Teleports:
				return GetItemsCountCategories(
				           GetTeleportItems(user, State.OwnItemsOnly)) +
				       GetItemsCountCategories(
				           GetAllianceCityTeleportItems(user, State.OwnItemsOnly));
			case Categories.UnitsAutoHideItem:
				return GetItemsCountCategories(GetAutoHideItems(user, State.OwnItemsOnly));
			case Categories.SectorShield:
				return GetItemsCountCategories(GetShieldItems(user, State.OwnItemsOnly));
			case Categories.AdditionalRaidLocations:
				return GetItemsCountCategories(GetAdditionalRaidLocationsItems(user, State.OwnItemsOnly));
			case Categories.TemporaryImprovements:
				return GetItemsCountCategories(GetConstructionWorkers(user, State.OwnItemsOnly))
				       + GetItemsCountCategories(GetResearchers(user, State.OwnItemsOnly))
				       + GetItemsCountCategories(GetDestroyerItems(user, State.OwnItemsOnly));
			case Categories.UraniumKits:
				// The resource kit collections are already restricted to held items inside
				// GetResourceKitCollection.
				return GetItemsCountCategories(GetResourceKitCollection(user, ResourceTypeId.Uranium));
			case Categories.TitaniteKits:
				return GetItemsCountCategories(GetResourceKitCollection(user, ResourceTypeId.Titanite));
			case Categories.MoneyKits:
				return GetItemsCountCategories(GetResourceKitCollection(user, ResourceTypeId.Money));
			case Categories.ResourceAcceleration:
				return GetItemsCountCategories(GetResourceAccelerationItems(user, State.OwnItemsOnly));
			case Categories.ConstructionItems:
				// CreateResKitCollection lists priced kits whether held or not, but kits the user
				// does not hold add zero to the sum.
				return GetItemsCountCategories(CreateResKitCollection(user, ResourceTypeId.ConstructionItems));
			case Categories.ActiveTemporyWorker:
				// Counts held resource packs that carry a nonzero gold amount.
				return GetItemsCountCategories(GetCrystalPackItem(user));
			case Categories.InventoryKeys:
				return GetItemsCountCategories(GetInventoryKeyItems(user, State.OwnItemsOnly));
			case Categories.BlueLightItem:
				// Blue light items are listed with their held count even when it is zero, so the
				// sum equals the number held.
				return GetItemsCountCategories(GetBlueLightItems(user));
			case Categories.VipItems:
				return GetItemsCountCategories(GetVipItems(user, State.OwnItemsOnly)) +
				       GetItemsCountCategories(GetSkillDiscardItems(user, State.OwnItemsOnly));
			case Categories.VipActivators:
				return GetItemsCountCategories(GetVipActivators(user, State.OwnItemsOnly));
			case Categories.VipPoints:
				return GetItemsCountCategories(GetVipPoints(user, State.OwnItemsOnly));
			case Categories.GemChests:
				return GetItemsCountCategories(GetGemChestItems(user, State.OwnItemsOnly));
			case Categories.GemRemovals:
				return GetItemsCountCategories(GetGemRemovalItems(user, State.OwnItemsOnly, true));
			case Categories.MissionChest:
				// Mission chests are counted from the active entries of each chest box rather than
				// from Parameters.
				return GetMissionChestCount(user);
			case Categories.Boosts:
				return GetItemsCountCategories(GetConstructionItems(user, State.OwnItemsOnly));
			case Categories.ResetDailyItem:
				return GetItemsCountCategories(GetResetDailyItems(user, State.OwnItemsOnly,
					resType : ResourceTypeId.GoldMoney));
			case Categories.ConstructionBlocks:
				return GetItemsCountCategories(GetConstructionBlocksItems(user, State.OwnItemsOnly));
			case Categories.ActiveTemporyResearcher:
				return GetItemsCountCategories(GetTowerBoostItems(user, State.OwnItemsOnly));
			// Any category without a branch reports zero.
			default:
				return 0;
			}
		}

		/// <summary>
		/// Returns 0 for an empty sequence.
		/// </summary>
		public static int GetItemsCountCategories(IEnumerable<BlackMarketItemBaseContext.Parameters> list)
		{
			return list.Sum(parameterse => { return parameterse.Count; });
		}

		/// <summary>
		/// Collects items of the given types that pass filter and merges those with equal keys into
		/// one entry. The entries come back in ascending key order. canUseFilter decides which
		/// merged items may become the entry's displayed Item.
		/// </summary>
		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetMergedItems(UserReadGuard user,
		    State state,
		    Func<BlackMarketItem, bool> filter,
		    Func<BlackMarketItem, bool> canUseFilter,
		    Func<BlackMarketItem, int> keySelector,
		    params BlackMarketItemTypeId[] types)
		{
			// Being sorted by key, the dictionary also fixes the display order; for example, keys
			// 300, 60 and 900 come out as 60, 300, 900.
			var res = new SortedDictionary<int, BlackMarketItemBaseContext.Parameters>();

			foreach (var type in types)
			{
				foreach (BlackMarketItem blackMarketItem in ItemsByType(type))
				{
					// Only items whose own type id equals the requested type are taken.
					if (type == blackMarketItem.ItemTypeId && filter(blackMarketItem))
					{
						AddToDictionary(res, keySelector(blackMarketItem), blackMarketItem, state,
						    canUseFilter(blackMarketItem), user.BlackMarket.GetItemsCount(blackMarketItem));
					}
				}
			}

			// An entry survives only if at least one of its merged items passed canUseFilter. In
			// OwnItemsOnly it must also have a positive summed count.
			return res.Values.Where(p => p.Item != null && (state != State.OwnItemsOnly || p.Count > 0));
		}

		/// <summary>
		/// Creates or updates the entry for key. It adds the user's count of this item and records
		/// the last usable item for the key.
		/// </summary>
		private static void AddToDictionary(IDictionary<int, BlackMarketItemBaseContext.Parameters> dict, int key,
		    BlackMarketItem item, State state, bool canUse, int count)
		{
			var parameters = default(BlackMarketItemBaseContext.Parameters);

			if (!dict.TryGetValue(key, out parameters))
			{
				// A new entry starts at count 0 and gets the item only if it is usable, so a key
				// whose first items are unusable stays Item-less until a usable one arrives.
				parameters = new BlackMarketItemBaseContext.Parameters(0)
				{
					Item = canUse ? item : null,
					IsOwnItem = state == State.OwnItemsOnly
				};

				dict[key] = parameters;
			}
			else
			{
				// A later usable item replaces the displayed one, so the last usable item in
				// catalog order wins.
				if (canUse)
				{
					parameters.Item = item;
				}
			}

			// Items the user does not hold still register the key and may set Item, but they leave
			// ItemId and Count untouched.
			if (count <= 0)
			{
				return;
			}

			// ItemId follows the last held item merged into the key. For example, held items 10 (2
			// units) and 11 (3 units) under one key give ItemId 11 and Count 5.
			parameters.ItemId = item.Id;
			parameters.Count += count;
		}

		/// <summary>
		/// Collects the enabled power bonus effect types, in the order attack, defense, then
		/// combined, for use as an effect id filter.
		/// </summary>
		public static EffectTypeId[] GetIncreasePowerIds()
		{
			var res = new List<int>();

			if (AppModel.Settings.Features.BlackMarket.EffectAttackPowerBonusEnabled)
			{
				res.Add((int)EffectTypeId.UserAttackPowerBonus);
			}

			if (AppModel.Settings.Features.BlackMarket.EffectDefensePowerBonusEnabled)
			{
				res.Add((int)EffectTypeId.UserDefensePowerBonus);
			}

			if (AppModel.Settings.Features.BlackMarket.EffectAttackAndDefensePowerBonusEnabled)
			{
				res.Add((int)EffectTypeId.UserAttackAndDefensePowerBonus);
			}

			return res.Select(i => (EffectTypeId)i).ToArray();
		}

		/// <summary>
		/// A missing filter accepts every item. A missing canUseFilter requires a price only in
		/// BuyableItems. A missing keySelector keys by item id, so nothing merges and every item
		/// keeps its own entry.
		/// </summary>
		private static IEnumerable<BlackMarketItemBaseContext.Parameters> DefaultGetter(UserReadGuard user,
		    BlackMarketItemTypeId type,
		    State state,
		    Func<BlackMarketItem, bool> filter = null,
		    Func<BlackMarketItem, bool> canUseFilter = null,
		    Func<BlackMarketItem, int> keySelector = null)
		{
			return GetMergedItems(user, state,
			    i => filter == null || filter(i),
			    i => canUseFilter != null
				    ? canUseFilter(i)
				    : state != State.BuyableItems || i.HasPrice,
			    i => keySelector != null
				    ? keySelector(i)
				    : i.Id,
			    type);
		}

		/// <summary>
		/// Checks the inclusive id range [minId, maxId], with the upper bound passed first; a null
		/// item never fits.
		/// </summary>
		private static bool IsFit(BlackMarketItem item, BlackMarketItemId maxId, BlackMarketItemId minId)
		{
			return item != null && item.Id >= (int)minId && item.Id <= (int)maxId;
		}

		public static BlackMarketItemBaseContext.Parameters GetNewItem(BlackMarketItem item, bool isOwnItem, int count)
		{
			return new BlackMarketItemBaseContext.Parameters(count)
			{
				IsOwnItem = isOwnItem,
				Item = item
			};
		}

		/// <summary>
		/// True when the user holds at least one item of the given type; a null catalog list gives
		/// false.
		/// </summary>
		public static bool ValidateItemsCountByTypeId(UserReadGuard user, BlackMarketItemTypeId bmTypeId)
		{
			var items = ItemsByType(bmTypeId);

			return items != null && items.Any(i => user.BlackMarket.GetItemsCount(i) > 0);
		}

		/// <summary>
		/// Keys held gold packs by their gold amount truncated to int, so packs with equal amounts,
		/// such as 99.9 and 99.2, merge into one entry with key 99.
		/// </summary>
		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetCrystalPackItem(UserReadGuard user)
		{
			return GetMergedItems(user, State.OwnItemsOnly,
				i => Math.Abs(i.ResourcesData.Resources.GoldMoney) > double.Epsilon,
			    i => true,
				i => (int)i.ResourcesData.Resources.GoldMoney,
			    BlackMarketItemTypeId.ResourceItems);
		}

		/// <summary>
		/// Lists held resource items whose resource type is one of resTypes. Each is keyed by id,
		/// so none merge.
		/// </summary>
		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetResourceKitCollection(UserReadGuard user, params ResourceTypeId[] resTypes)
		{
			var res = GetMergedItems(user, State.OwnItemsOnly,
			    i => resTypes.Contains(i.ResourcesData.Resources.ToResourcesType()),
			    i => true,
			    i => i.Id,
			    BlackMarketItemTypeId.ResourceItems).ToList();

			// Orders ascending by Biochips, then Money, Titanite, Uranium and ConstructionItems.
			// Item is never null here because GetMergedItems drops Item-less entries.
			res.Sort((item1, item2) =>
			{
				var resources = item1.Item.ResourcesData.Resources;
				var newResources = item2.Item.ResourcesData.Resources;

				var compareRes = resources.Biochips.CompareTo(newResources.Biochips);
				if (compareRes != 0)
				{
					return compareRes;
				}

				compareRes = resources.Money.CompareTo(newResources.Money);
				if (compareRes != 0)
				{
					return compareRes;
				}

				compareRes = resources.Titanite.CompareTo(newResources.Titanite);
				if (compareRes != 0)
				{
					return compareRes;
				}

				compareRes = resources.Uranium.CompareTo(newResources.Uranium);
				if (compareRes != 0)
				{
					return compareRes;
				}

				return resources.ConstructionItems.CompareTo(newResources.ConstructionItems);
			});

			return res;
		}

		/// <summary>
		/// Builds one entry per resource boost item without merging. Items whose boost index is
		/// negative are skipped.
		/// </summary>
		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetResourceAccelerationItems(UserReadGuard user, State state)
		{
			var res = new List<BlackMarketItemBaseContext.Parameters>();

			foreach (BlackMarketItem blackMarketItem in ItemsByType(BlackMarketItemTypeId.ResourceBoostItems))
			{
				var count = user.BlackMarket.GetItemsCount(blackMarketItem);
				var include = GetResourceBoostIndex(blackMarketItem) >= 0;

				// AllItems adds no condition, so only the boost index decides inclusion there.
				switch (state)
				{
				case State.BuyableItems:
					include &= blackMarketItem.HasPrice;
					break;
				case State.OwnItemsOnly:
					include &= count > 0;
					break;
				}

				if (include)
				{
					res.Add(GetNewItem(blackMarketItem, state == State.OwnItemsOnly, count));
				}
			}

			// Orders by resource index and then by duration, longest first. For example, Money
			// boosts of 3600 and 86400 seconds come out as 86400, then 3600.
			res.Sort((i1, i2) =>
			{
				var compareRes = GetResourceBoostIndex(i1.Item).CompareTo(GetResourceBoostIndex(i2.Item));

				return compareRes != 0
					? compareRes
					: i2.Item.ResourcesBoostData.DurationSeconds.CompareTo(i1.Item.ResourcesBoostData.DurationSeconds);
			});

			return res;
		}

		/// <summary>
		/// Maps a boost to its sort group: Money 0, Titanite 1, Uranium 2. Returns -1, which
		/// excludes the item, for any other type or resource.
		/// </summary>
		private static int GetResourceBoostIndex(BlackMarketItem item)
		{
			if (item.ItemTypeId != BlackMarketItemTypeId.ResourceBoostItems)
			{
				return -1;
			}

			var res = BlackMarketItemHelper.GetResourceBoostTypeId(item.ResourcesBoostData.Resources);

			// A boost with no single resource type gets group 3 when new resource boosts are
			// enabled, and -1 otherwise.
			if (res == null)
			{
				return AppModel.Settings.Features.NewResourceBoostsEnabled ? 3 : -1;
			}

			switch (res.Value)
			{
			case ResourceTypeId.Money:
				return 0;
			case ResourceTypeId.Titanite:
				return 1;
			case ResourceTypeId.Uranium:
				return 2;
			default:
				return -1;
			}
		}

		/// <summary>
		/// Sums the active entries of every mission chest box at the user's normalized time; a
		/// chest without a box adds nothing.
		/// </summary>
		public static int GetMissionChestCount(UserReadGuard user)
		{
			var count = 0;
			foreach (BlackMarketItem blackMarketItem in StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[(int)BlackMarketItemTypeId.MissionObeliskItems])
			{
				var localCount = 0;
				BmiBox bmiBox = user.BlackMarket.GetBmiBox(blackMarketItem.Id);
				if (bmiBox != null)
				{
					localCount = bmiBox.GetAciveCount(user.Normalization.Time);
				}

				count += localCount;
			}

			return count;
		}

		/// <summary>
		/// Yields one entry per mission chest, even when the user has no box for it. The work runs
		/// only when the sequence is enumerated.
		/// </summary>
		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetMissionChests(UserReadGuard user,
			Action markAsDirtyAction)
		{
			foreach (BlackMarketItem chest in
				StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[(int)BlackMarketItemTypeId.MissionObeliskItems])
			{
				var expiryDate = default(DateTime?);

				BmiBox bmiBox = user.BlackMarket.GetBmiBox(chest.Id);

				if (bmiBox != null)
				{
					// Expired dates are removed from the box's own list in place, so enumerating
					// this sequence changes the user's box data.
					bmiBox.ExpiryDates.RemoveAll(exp => exp <= user.Normalization.Time);

					if (bmiBox.ExpiryDates.Any())
					{
						expiryDate = bmiBox.ExpiryDates.Min();
					}
				}

				// The earliest remaining expiry becomes the entry's expiry. With no box or no
				// remaining dates, the entry is not expirable.
				yield return GetNewChestItem(chest, expiryDate, markAsDirtyAction);
			}
		}

		private static BlackMarketItemBaseContext.Parameters GetNewChestItem(BlackMarketItem chest,
			DateTime?               expiryDate,
			Action                  markAsDirty)
		{
			return new BlackMarketItemBaseContext.Parameters(1)
			{
				Item               = chest,
				ExpireTime         = expiryDate,
				IsExpirable        = expiryDate.HasValue,
				StateChangedCallback = markAsDirty
			};
		}

		/// <summary>
		/// Ignores any state and yields every blue light item with its held count, flagged as
		/// owned.
		/// </summary>
		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetBlueLightItems(UserReadGuard user)
		{
			foreach (var blackMarketItem in StaticData.Current
				.BlackMarketData.BlackMarketItemsByTypeId[(int)BlackMarketItemTypeId.BluelightBonusItems])
			{
				var count = user.BlackMarket.GetItemsCount(blackMarketItem);

				yield return new BlackMarketItemBaseContext.Parameters(count)
				{
					IsOwnItem = true,
					Item = blackMarketItem
				};
			}
		}

		/// <summary>
		/// Time boosts merge by their duration rounded to whole seconds, so equal durations share
		/// one entry.
		/// </summary>
		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetConstructionItems(UserReadGuard user,
		    State state)
		{
			Func<BlackMarketItem, int> keySelector = i => (int)Math.Round(i.BoostData.TimeSeconds);
			return DefaultGetter(user, BlackMarketItemTypeId.BoostItems, state, i => i.BoostData.TimeSeconds > 0, keySelector: keySelector);
		}

		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetTowerBoostItems(UserReadGuard user,
		    State state)
		{
			// Coefficient boosts are keyed in hundredths, for example 0.25 becomes 25. Absolute
			// values are truncated to int, so equal boosts merge.
			Func<BlackMarketItem, int> keySelector = i => (int)(i.BoostTowerUpgradeData.IsCoefficient ? i.BoostTowerUpgradeData.BoostValue * 100 : i.BoostTowerUpgradeData.BoostValue);
			return DefaultGetter(user, BlackMarketItemTypeId.TowerBoostItems, state, i => i.BoostTowerUpgradeData.BoostValue > 0, keySelector: keySelector);
		}

		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetGemChestItems(UserReadGuard user, State state)
		{
			if (!AppModel.Settings.Features.Unit.GemsEnabled)
			{
				return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();
			}

			// BuyableItems uses the lower of the two upper id bounds, which narrows the buyable
			// range compared with the other states.
			var maxId = (BlackMarketItemId)(state == State.BuyableItems ? 404 : 411);
			// In BuyableItems, chests merge and sort by rounded gold price; otherwise they are
			// keyed by id.
			return GetMergedItems(user, state, i => IsFit(i, maxId, BlackMarketItemId.Gem2ChestsLvl1), i => state != State.BuyableItems || i.HasPrice,
			    i => (int)Math.Round(state == State.BuyableItems ? i.OriginalPrice.GoldMoney : i.Id),
			    BlackMarketItemTypeId.GemChestItems);
		}

		/// <summary>
		/// Slot activators rank as 0 when enabled, and gem removals rank by their target gem level.
		/// Anything else gets -1.
		/// </summary>
		private static int GetGemRemovalIndex(BlackMarketItem item, bool slotKeyEnabled)
		{
			if (item == null)
			{
				return -1;
			}

			if (slotKeyEnabled && item.SlotActivatorData != null)
			{
				return 0;
			}

			return item.GemRemovalData == null ? -1 : item.GemRemovalData.GemLevelTo;
		}

		/// <summary>
		/// Slot activators and gem removals are keyed by that rank. Removals to the same level
		/// therefore merge, and slot keys sort first.
		/// </summary>
		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetGemRemovalItems(UserReadGuard user, State state,
			bool                    slotKeyEnabed = true)
		{
			return GetMergedItems(user, state,
			    i => (slotKeyEnabed && i.SlotActivatorData != null || i.GemRemovalData != null) && GetGemRemovalIndex(i, slotKeyEnabed) >= 0,
			    i => state != State.BuyableItems || i.HasPrice, i => GetGemRemovalIndex(i, slotKeyEnabed),
			    BlackMarketItemTypeId.SlotActivatorItems, BlackMarketItemTypeId.GemRemovalItems);
		}

		//Teleport Items
		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetTeleportItems(UserReadGuard user, State state)
		{
			// Without a map position no teleports are listed; in BuyableItems they are keyed and
			// ordered by gold price.
			return user.MapPos == null ? Enumerable.Empty<BlackMarketItemBaseContext.Parameters>() :

				DefaultGetter(user, BlackMarketItemTypeId.SectorTeleportItems, state,
				    keySelector: i => (int)Math.Round(state == State.BuyableItems ? i.OriginalPrice.GoldMoney : i.Id));
		}

		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetSendTroopsBoostItems(UserReadGuard user, State state)
		{
			if (!AppModel.Settings.Features.MovementBoostsEnabled)
			{
				return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();
			}

			// The price key applies only to priced items in BuyableItems. Unpriced ones keep their
			// id key, and they are dropped unless a priced item shares that key.
			return GetMergedItems(user, state, i => i.BoostData.SpeedUpCoeficient > 0, i => state != State.BuyableItems || i.HasPrice,
			    i => (int)Math.Round(state == State.BuyableItems && i.HasPrice ? i.OriginalPrice.GoldMoney : i.Id),
			    BlackMarketItemTypeId.BoostItems);
		}

		//Construction Blocks
		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetConstructionBlocksItems(UserReadGuard user, State state)
		{
			// In BuyableItems the list is empty once no construction blocks are left to obtain.
			if (state == State.BuyableItems && user.Invitation.GetLeftConstructionBlocks() == 0)
			{
				return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();
			}

			return DefaultGetter(user, BlackMarketItemTypeId.ConstructionPointItems, state,
				keySelector: i => (int)Math.Round(state == State.BuyableItems ? i.OriginalPrice.GoldMoney : i.Id));
		}

		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetAllianceCityTeleportItems(UserReadGuard user, State state)
		{
			// Needs both alliance city data and the feature flag; otherwise the list is empty.
			if (StaticData.Current.AllianceCityData == null || !AppModel.Settings.Features.AllianceCitiesEnabled)
			{
				return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();
			}

			return DefaultGetter(user, BlackMarketItemTypeId.AllianceCityTeleportItems, state,
				keySelector: i => (int)Math.Round(state == State.BuyableItems ? i.OriginalPrice.GoldMoney : i.Id));
		}

		/// <summary>
		/// Hidden when the user lacks the skill cleaner building, unless ignoreObeliskExistence is
		/// set. Only the SkillPointsDiscard item is listed.
		/// </summary>
		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetSkillDiscardItems(UserReadGuard user, State state, bool ignoreObeliskExistence = false)
		{
			if (!ignoreObeliskExistence && user.Sector.GetBuildingByType(SceneObjectTypeId.Obelisk) == null)
			{
				yield break;
			}

			var type = StaticData.Current.BlackMarketData.GetType(BlackMarketItemId.SkillPointsDiscard);

			if (type == null)
			{
				yield break;
			}

			var count = user.BlackMarket.GetItemsCount(type);
			var showItem = false;

			// AllItems shows the item unconditionally, BuyableItems needs a price and OwnItemsOnly
			// needs a held count.
			switch (state)
			{
			case State.AllItems:
				showItem = true;
				break;
			case State.BuyableItems:
				showItem = type.HasPrice;
				break;
			case State.OwnItemsOnly:
				showItem = count > 0;
				break;
			}

			if (showItem)
			{
				yield return GetNewItem(type, state == State.OwnItemsOnly, count);
			}
		}

		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetShieldItems(UserReadGuard user, State state,
			ResourceTypeId?         resType = null)
		{
			// Without effect data the user gets no shield list.
			if (!user.Effect.HasData)
			{
				return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();
			}

			var isFullProtect = AppModel.Settings.Features.FullProtectionEnabled;
			var isIntProtect  = AppModel.Settings.Features.IntelligenceProtectionEnabled;

			// Full protection and intelligence protection are each included only while their own
			// flag is on. Outside BuyableItems an item is usable if it is held or could be bought.
			// In OwnItemsOnly, entries merge on the effect type's numeric value plus the duration
			// in seconds.
			var res = DefaultGetter(user, BlackMarketItemTypeId.EffectItems, state,
				i => i.EffectData != null && ((i.EffectData.TypeId == EffectTypeId.UserFullProtection && isFullProtect)
					|| (i.EffectData.TypeId == EffectTypeId.UserProtectionIntelligence && isIntProtect)),
			    i => state == State.BuyableItems && i.HasPrice && (resType == null || i.OriginalPrice.FromType(resType.Value) > 0) ||
			         state != State.BuyableItems && (user.BlackMarket.GetItemsCount(i) > 0 ||
			           i.HasPrice && (resType == null || i.OriginalPrice.FromType(resType.Value) > 0)),
			    keySelector: i => (int)Math.Round(state == State.OwnItemsOnly ? (int)i.EffectData.TypeId + i.EffectData.TimeSeconds : i.Id)); 
			return res;
		}

		/// <summary>
		/// Yields a VIP item only when it has at least one expiration record and none of its
		/// records lies after the user's normalized time. OwnItemsOnly does not filter by count
		/// here.
		/// </summary>
		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetVipItems(UserReadGuard user, State state)
		{
			foreach (var blackMarketItem in StaticData.Current.BlackMarketData
				.BlackMarketItemsByTypeId[(int)BlackMarketItemTypeId.VipItems])
			{
				var isVipItem = false;
				var allChecksOk = true;

				if (state == State.BuyableItems)
				{
					allChecksOk = blackMarketItem.HasPrice;
				}

				// A single future expiration is enough to hide the item, and an item with no
				// records is never listed.
				foreach (var exp in user.BlackMarket.ExportBmiExpiration(blackMarketItem))
				{
					isVipItem = true;

					if (exp > user.Normalization.Time)
					{
						allChecksOk = false;
					}
				}

				if (isVipItem && allChecksOk)
				{
					yield return GetNewItem(blackMarketItem, state == State.OwnItemsOnly,
						user.BlackMarket.GetItemsCount(blackMarketItem));
				}
			}
		}

		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetVipActivators(UserReadGuard user, State state)
		{
			// A user at VIP level 0 gets no activators.
			if (user.Vip.VipLevel == 0)
			{
				return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();
			}

			// In BuyableItems an activator is usable only if it is priced and both level bounds
			// are set and contain the user's level. Activators of equal rounded duration merge,
			// and the last usable one is shown.
			return GetMergedItems(user, state, i => true,
				i => state != State.BuyableItems || (i.HasPrice && i.VipActivatorData.MinLevel != null && user.Vip.VipLevel >= i.VipActivatorData.MinLevel && i.VipActivatorData.MaxLevel != null && user.Vip.VipLevel <= i.VipActivatorData.MaxLevel), 
				i => (int)Math.Round(i.VipActivatorData.DurationSeconds),
			    BlackMarketItemTypeId.VipActivatorItems);
		}

		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetVipPoints(UserReadGuard user, State state)
		{
			// Items with the same point amount merge into one entry.
			Func<BlackMarketItem, int> keySelector = i => i.VipPointsData.Points;
			return DefaultGetter(user, BlackMarketItemTypeId.VipPointItems, state, keySelector: keySelector);
		}

		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetSpecialItems(UserReadGuard user, State state)
		{
			// The usable check is always true, so even unpriced upgrade packs in the id range
			// appear in BuyableItems.
			return DefaultGetter(user, BlackMarketItemTypeId.UpgradePackItems, state,
			    i => IsFit(i, BlackMarketItemId.ItemUpgradeTechnology2Pack500,
				    BlackMarketItemId.ItemUpgradeBuildingPack1), i => true);
		}

		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetInventoryKeyItems(UserReadGuard user, State state)
		{
			// Only inventory keys within the inclusive id range are listed.
			return DefaultGetter(user, BlackMarketItemTypeId.InventoryKeyItems, state,
			    i => IsFit(i, BlackMarketItemId.InventoryKeyEpicTier4, BlackMarketItemId.InventoryKeyUncommonTier1));
		}

		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetCancelUnitItems(UserReadGuard user, State state)
		{
			// Needs the cancel unit feature and a map position.
			if (!AppModel.Settings.Features.CancelUnitEnabled || user.MapPos == null)
			{
				return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();
			}

			return DefaultGetter(user, BlackMarketItemTypeId.CancelUnitItems, state);
		}


		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetAutoHideItems(UserReadGuard user, State state,
			ResourceTypeId?         resType = null)
		{
			if (!AppModel.Settings.Features.UnitAutoHideEnabled)
			{
				return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();
			}
			
			// In BuyableItems, when resType is given, the price in that resource must be positive.
			// Held items merge by their rounded duration.
			return GetMergedItems(user, state, i => i.EffectData.TypeId == EffectTypeId.UserAutoMoveTroopsBunker,
				i => state != State.BuyableItems || i.HasPrice && (resType == null || i.OriginalPrice.FromType(resType.Value) > 0),
			    i => (int)Math.Round(state == State.OwnItemsOnly ? i.EffectData.TimeSeconds : i.Id),
			    BlackMarketItemTypeId.EffectItems);
		}

		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetResetDailyItems(UserReadGuard user, State state,
			ResourceTypeId?          resType                = null,
			DailyQuestKind?          questKind              = null)
		{
			if (!AppModel.Settings.Features.ResetDailyEnabled || user.Quests.DailyQuestData == null)
			{
				return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();
			}

			Func<BlackMarketItem, int> keySelector;
			// Outside OwnItemsOnly each item keeps its own entry. Held items merge by quest kind,
			// so all held resets for one kind form a single entry.
			if (state != State.OwnItemsOnly)
			{
				keySelector = i => i.Id;
			}
			else
			{
				keySelector = i => (int) i.ResetDaily.DailyQuestKind;
			}

			// A price is required in every state, and when questKind is given only items of that
			// kind pass.
			return GetMergedItems(user, state,
								  i => i.HasPrice &&
								      (questKind == null || i.ResetDaily.DailyQuestKind == questKind &&  questKind != null),
								  i => state != State.BuyableItems || i.HasPrice && (resType == null || i.OriginalPrice.FromType(resType.Value) > 0),
								  keySelector,
				                  BlackMarketItemTypeId.ResetDailyItems);
		}

		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetAdditionalRaidLocationsItems(UserReadGuard user, State state)
		{
			// In BuyableItems the list is hidden when the helper rejects showing extra raid
			// locations.
			if (state == State.BuyableItems && !BlackMarketItemHelper.ValidateAditionalLocationsItemDisplay(user))
			{
				return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();
			}
			
			return DefaultGetter(user, BlackMarketItemTypeId.AdditionalRaidLocationsItems, state,
				keySelector: i => (int)Math.Round(state == State.BuyableItems ? i.OriginalPrice.GoldMoney : i.Id));
		}

		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetConsumptionBoostItems(UserReadGuard user, State state)
		{
			// Consumption boosts exist only while new resource boosts are enabled.
			if (!AppModel.Settings.Features.NewResourceBoostsEnabled)
			{
				return Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();
			}

			var res = DefaultGetter(user, BlackMarketItemTypeId.ResourceConsumptionItems, state);

			return res;
		}

		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetConstructionWorkers(
		    UserReadGuard user,
		    State         state = State.OwnItemsOnly)
		{
			// Construction workers, researchers and destroyers use the default rules with item ids
			// as keys; the state defaults to OwnItemsOnly.
			var res = DefaultGetter(user, BlackMarketItemTypeId.ConstructionWorkerItems, state);

			return res;
		}

		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetResearchers(
		    UserReadGuard user,
		    State         state = State.OwnItemsOnly)
		{
			var res = DefaultGetter(user, BlackMarketItemTypeId.ResercherItems, state);

			return res;
		}

		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetDestroyerItems(
		    UserReadGuard user,
		    State         state = State.OwnItemsOnly)
		{
			var res = DefaultGetter(user, BlackMarketItemTypeId.ItemDestroyerItems, state);

			return res;
		}

		public static IEnumerable<BlackMarketItemBaseContext.Parameters> CreateResKitCollection(UserReadGuard user,
		    ResourceTypeId resTypeId)
		{
			// Takes priced resource items with a non-empty price and the given resource type from
			// the catalog, regardless of what the user holds.
			var res = StaticData.Current.BlackMarketData
				.BlackMarketItemsByTypeId[(int)BlackMarketItemTypeId.ResourceItems].Where(item =>
				item.HasPrice && !item.OriginalPrice.IsEmpty() && 
				item.ResourcesData.Resources.ToResourcesType() == resTypeId).ToList(); 
			
			// Orders ascending by Uranium, then Titanite, Money and ConstructionItems, which
			// differs from the order in GetResourceKitCollection.
			res.Sort((left, right) =>
			{
				var leftResources  = left.ResourcesData.Resources;
				var rightResources = right.ResourcesData.Resources;

				var compareRes = leftResources.Uranium.CompareTo(rightResources.Uranium);

				if (compareRes != 0)
				{
					return compareRes;
				}

				compareRes = leftResources.Titanite.CompareTo(rightResources.Titanite);

				if (compareRes != 0)
				{
					return compareRes;
				}

				compareRes = leftResources.Money.CompareTo(rightResources.Money);

				if (compareRes != 0)
				{
					return compareRes;
				}

				return leftResources.ConstructionItems.CompareTo(rightResources.ConstructionItems);
			});

			// Each kit is marked not owned but carries the user's held count, which may be zero.
			return res
				.Select(item => GetNewItem(item, false, user.BlackMarket.GetItemsCount(item)));
		}


		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetEffectItems(UserReadGuard user, State state,
			ResourceTypeId?         resType                 = null,
		    bool onlyItemsWithPrice = true,
			params EffectTypeId[]   ids)
		{
			// When onlyItemsWithPrice is set, only priced items pass. resType is checked only in
			// BuyableItems. Held items merge on the effect type's numeric value plus the truncated
			// power, with a missing power counting as 0.
			var res = GetMergedItems(user, state,
			     i => ids.Contains(i.EffectData.TypeId) && 
			          (!onlyItemsWithPrice || i.HasPrice) && 
			          (state != State.BuyableItems || resType == null || i.OriginalPrice.FromType(resType.Value) > 0) ,
			     i => true,
			     i => state == State.OwnItemsOnly ? (int)i.EffectData.TypeId + (int)(i.EffectData.Power ?? 0) : i.Id,
				 BlackMarketItemTypeId.EffectItems);
			return res;
		}

		/// <summary>
		/// Yields one suggested pack per missing resource with a positive amount, in the order
		/// uranium, titanite, money; a null input yields nothing.
		/// </summary>
		public static IEnumerable<BlackMarketItemBaseContext.Parameters> GetResPackItemsParametersList(UserReadGuard user, Resources missingResources)
		{
			if (missingResources == null)
			{
				yield break;
			}

			if (missingResources.Uranium > 0)
			{
				yield return GetResourcePackByType(user, ResourceTypeId.Uranium, missingResources.Uranium);
			}

			if (missingResources.Titanite > 0)
			{
				yield return GetResourcePackByType(user, ResourceTypeId.Titanite, missingResources.Titanite);
			}

			if (missingResources.Money > 0)
			{
				yield return GetResourcePackByType(user, ResourceTypeId.Money, missingResources.Money);
			}
		}

		/// <summary>
		/// Flags only the final entry as last in the list; a null or empty list is left alone.
		/// </summary>
		public static void SetListIndexFlag(List<BlackMarketItemBaseContext.Parameters> itemsList)
		{
			if (itemsList == null) return;

			for (int idx = 0; idx < itemsList.Count; idx++)
			{
				var item = itemsList[idx];
				item.IsLastInList = idx == itemsList.Count - 1;
			}
		}

		/// <summary>
		/// Returns resource items of one resource type, largest amount first. With ownItems set
		/// they must be held; otherwise the shop must give them a price.
		/// </summary>
		private static IEnumerable<BlackMarketItem> GetBlackMarketItemsByType(UserReadGuard user,
			ResourceTypeId typeId, bool ownItems)
		{
			return  
				ItemsByType(BlackMarketItemTypeId.ResourceItems)
					.OrderByDescending(item => item.ResourcesData.Resources.GetAny())
					.Where(item => (ownItems 
						|| user.Shop.GetBlackMarketItemPrice(item) != null) &&
						item.ResourcesData.Resources.ToResourcesType() == typeId && (!ownItems || user.BlackMarket.GetItemsCount(item) > 0));
		}

		private static BlackMarketItemBaseContext.Parameters GetResourcePackByType(UserReadGuard user,
			ResourceTypeId typeId, double missingValue)
		{
			var isOwnItem = true;
			// Held packs are preferred; only when none is held does the search fall back to packs
			// the shop prices.
			var items = GetBlackMarketItemsByType(user, typeId, true).ToList();

			if (items.Count == 0)
			{
				isOwnItem = false;
				items = GetBlackMarketItemsByType(user, typeId, false).ToList();
			}

			BlackMarketItem currentItem = null;

			// The largest pack is taken first, then any smaller one that still exceeds
			// missingValue replaces it. For example, with packs 10000, 5000 and 1000 and 3000
			// missing, 5000 is chosen; with 20000 missing, 10000 stays.
			for (int i = 0; i < items.Count; i++)
			{
				if (i == 0)
				{
					currentItem = items[i];
					continue;
				}

				var currentPackValue = items[i].ResourcesData.Resources.GetAny();

				if (currentPackValue > missingValue)
				{
					currentItem = items[i];
				}
			}

			// With no candidate packs, currentItem stays null and that null is passed to
			// GetItemsCount and GetNewItem.
			return GetNewItem(currentItem, isOwnItem, user.BlackMarket.GetItemsCount(currentItem));
		}	
	}
}
