/*
 * Changes a user's black market holdings: it activates bought items through the appliers inherited
 * from the read-only base, adds and removes item copies, and keeps pack counts, resource-kit ids
 * and purchase counters. All copies of one item type share a BmiBox in BoughtItems. The box holds
 * a Count plus the expiry dates of the copies that expire, and copies without a life time add only
 * to Count. Methods that write boxes first call InitializeIfNeeded, because BoughtItems is null
 * until GameData.BlackMarketData and its BoxesItems exist. Expiry is judged against
 * GameData.NormalizationTime, and adding or removing single copies enqueues ItemsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Appliers;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket
{
    public class BlackMarketWrapper : BlackMarketWrapperReadOnly
    {
        public BlackMarketWrapper(User user, UserWrapper wrapper)
            : base(user, wrapper)
        {
        }

        /// <summary>
        /// Asks the appliers in array order, and only the first one whose IsApplicable accepts the
        /// item applies it and returns its undo state. A null result means no applier handles the
        /// item and nothing changed.
        /// </summary>
        public ItemUndoState ActivateItem(BlackMarketItem item, int count = 1)
        {
            InitializeIfNeeded();

            foreach (var applier in Appliers)
            {
                if (applier.IsApplicable(item))
                {
                    return applier.Apply(item, count);
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike ActivateItem, this gives Undo to every applier that accepts state.Item, not just
        /// the first. A null state is ignored.
        /// </summary>
        public void UndoActivate(ItemUndoState state, int count = 1)
        {
            if (state == null) return;

            InitializeIfNeeded();

            foreach (var applier in Appliers)
            {
                if (applier.IsApplicable(state.Item))
                {
                    applier.Undo(state, count);
                }
            }
        }

        public BoostTypeId GetBoostType(BlackMarketItem item)
        {
            int percentage;
            return GetBoostType(item, out percentage);
        }

        /// <summary>
        /// Picks the boost by a fixed priority of Titanite, then Uranium, then Money, and takes the
        /// first positive amount, cast to int, as the percentage. For example, Titanite 0, Uranium
        /// 25 and Money 10 give ResourcesUranium with 25. Throws ArgumentException when the item
        /// has no boost data or no positive amount.
        /// </summary>
        public BoostTypeId GetBoostType(BlackMarketItem item, out int percentage)
        {
            if (item.ResourcesBoostData == null)
                throw new ArgumentException();

            var data = item.ResourcesBoostData.Resources;

            BoostTypeId boost;

            if (data.Titanite > 0)
            {
                boost = BoostTypeId.ResourcesTitanite;
                percentage = (int)data.Titanite;
            }
            else if (data.Uranium > 0)
            {
                boost = BoostTypeId.ResourcesUranium;
                percentage = (int)data.Uranium;
            }
            else if (data.Money > 0)
            {
                boost = BoostTypeId.ResourcesMoney;
                percentage = (int)data.Money;
            }
            else
                throw new ArgumentException();

            return boost;
        }

        /// <summary>
        /// Reading returns 0 while no black market data exists, and writing creates that data
        /// first. The member is declared new, so callers holding a base-typed reference reach only
        /// the read-only getter.
        /// </summary>
        public new int StrategyTroopsPurchasesCount
        {
            get { return GameData.BlackMarketData != null ? GameData.BlackMarketData.StrategyTroopsPurchasesCount : 0; }
            set
            {
                InitializeIfNeeded();

                GameData.BlackMarketData.StrategyTroopsPurchasesCount = value;
            }
        }

        /// <summary>
        /// Same lazy read and write as StrategyTroopsPurchasesCount.
        /// </summary>
        public new int TroopsPurchasesCount
        {
            get { return GameData.BlackMarketData != null ? GameData.BlackMarketData.TroopsPurchasesCount : 0; }
            set
            {
                InitializeIfNeeded();

                GameData.BlackMarketData.TroopsPurchasesCount = value;
            }
        }

        /// <summary>
        /// Same lazy read and write as StrategyTroopsPurchasesCount.
        /// </summary>
        public new int DrawingsPurchasesCount
        {
            get { return GameData.BlackMarketData != null ? GameData.BlackMarketData.DrawingsPurchasesCount : 0; }
            set
            {
                InitializeIfNeeded();

                GameData.BlackMarketData.DrawingsPurchasesCount = value;
            }
        }

        /// <summary>
        /// Adds the copies one by one, so each copy gets its own expiry and its own ItemsChanged. A
        /// count of zero or less adds nothing.
        /// </summary>
        public void AddItems(int typeId, int count)
        {
            for (var i = 0; i < count; i++)
            {
                AddItem(typeId);
            }
        }

        /// <summary>
        /// An id unknown to static data throws before anything is stored.
        /// </summary>
        public UserBmiData AddItem(int typeId)
        {
            var info = StaticData.Current.BlackMarketData.GetType(typeId);

            if (info == null)
            {
                throw new ArgumentException("Item not found");
            }

            return AddItem(info);
        }

        /// <summary>
        /// Adds one copy. If the item has a LifeTime, the copy expires at NormalizationTime plus
        /// that life time, so 10:00 plus two hours gives 12:00. The returned UserBmiData names this
        /// copy, so RemoveItem can take it out again.
        /// </summary>
        public UserBmiData AddItem(BlackMarketItem item)
        {
            InitializeIfNeeded();

            DateTime? expiryDate = null;

            if (item.LifeTime.HasValue)
            {
                expiryDate = GameData.NormalizationTime.Add(item.LifeTime.Value);
            }

            AddBoxImpl(item.Id, expiryDate);
            ItemsChanged.Enqueue();

            return new UserBmiData(item.Id, expiryDate);
        }

        /// <summary>
        /// Restores a copy described by a UserBmiData. Pack types get no box: their ItemCount is
        /// added to the pack type's counter, and bmi.ExpiryDate is not used.
        /// </summary>
        public void AddItem(UserBmiData bmi)
        {
            InitializeIfNeeded();

            var type = StaticData.Current.BlackMarketData.GetType(bmi.TypeId);

            if (type.PackData == null)
            {
                AddBoxImpl(bmi.TypeId, bmi.ExpiryDate);
            }
            else
            {
                var data = GameData.BlackMarketData;

                // The counter is keyed by the pack type's int value, the same key that
                // AddPackItems and GetPackItemsCount use.
                var id = (int)type.PackData.Type;
                var count = type.PackData.ItemCount;

                if (data.CountByBlackMarketPackType == null)
                    data.CountByBlackMarketPackType = new Dictionary<int, int>();

                if (data.CountByBlackMarketPackType.ContainsKey(id))
                    data.CountByBlackMarketPackType[id] += count;
                else
                    data.CountByBlackMarketPackType.Add(id, count);
            }

            ItemsChanged.Enqueue();
        }

        /// <summary>
        /// Creates the box on first use, records an expiry only when one is given, and always
        /// increments Count. Count can therefore exceed the number of stored expiry dates by the
        /// copies that have none.
        /// </summary>
        private void AddBoxImpl(int typeId, DateTime? expiryDate = null)
        {
            InitializeIfNeeded();

            if (!BoughtItems.ContainsKey(typeId))
            {
                BoughtItems.Add(typeId, new BmiBox());
            }

            var box = BoughtItems[typeId];

            if (expiryDate.HasValue)
            {
                if (box.ExpiryDates == null)
                    box.ExpiryDates = new List<DateTime>();
                box.ExpiryDates.Add(expiryDate.Value);
            }

            ++box.Count;
        }

        /// <summary>
        /// Each step goes through RemoveActiveItem, which throws once no active copy is left.
        /// Copies removed before the throw stay removed.
        /// </summary>
        public void RemoveItems(int typeId, int count)
        {
            for (var i = 0; i < count; i++)
            {
                RemoveActiveItem(typeId);
            }
        }

        /// <summary>
        /// Removes one active copy and drops the box from BoughtItems once its Count reaches zero.
        /// Throws when the type has no box or no active copy.
        /// </summary>
        public UserBmiData RemoveActiveItem(int typeId)
        {
            InitializeIfNeeded();

            BmiBox box;

            if (!BoughtItems.TryGetValue(typeId, out box) ||
                box.GetAciveCount(GameData.NormalizationTime) <= 0)
                throw new ArgumentException("Not found");

            // The expiry is null when the removed copy had no expiry date.
            var expiry = RemoveActiveItemImpl(box);
            var result = new UserBmiData(typeId, expiry);

            if (box.Count <= 0)
            {
                BoughtItems.Remove(typeId);
            }

            ItemsChanged.Enqueue();

            return result;
        }

        /// <summary>
        /// Removes the active copy whose expiry matches data.ExpiryDate, or the earliest active one
        /// when that date is null. A type with no box is ignored.
        /// </summary>
        public void RemoveActiveItem(UserBmiData data)
        {
            RemoveItemBase(data, (d, t) => RemoveActiveItemImpl(d, t));
        }

        /// <summary>
        /// Works like RemoveActiveItem(UserBmiData), but copies whose expiry has already passed can
        /// also match.
        /// </summary>
        public void RemoveItem(UserBmiData data)
        {
            RemoveItemBase(data, (d, t) => RemoveItemImpl(d, t));
        }

        /// <summary>
        /// Shared removal path. Without a box nothing happens; otherwise removeImpl runs and an
        /// emptied box is dropped. ItemsChanged is enqueued even if removeImpl found no matching
        /// copy.
        /// </summary>
        private void RemoveItemBase(UserBmiData data, System.Action<BmiBox, DateTime?> removeImpl)
        {
            InitializeIfNeeded();

            BmiBox box;

            if (!BoughtItems.TryGetValue(data.TypeId, out box))
                return;

            removeImpl(box, data.ExpiryDate);

            if (box.Count <= 0)
            {
                BoughtItems.Remove(data.TypeId);
            }

            ItemsChanged.Enqueue();
        }

        /// <summary>
        /// Returns null without changes when no copy is active at NormalizationTime. Otherwise only
        /// the box's active expiry dates are candidates.
        /// </summary>
        private DateTime? RemoveActiveItemImpl(BmiBox box, DateTime? expiryDate = null)
        {
            if (box.GetAciveCount(GameData.NormalizationTime) <= 0) return null;

            return RemoveItemImplBase(box, expiryDate, b => b.GetActiveExpiryDates(GameData.NormalizationTime));
        }

        private DateTime? RemoveItemImpl(BmiBox box, DateTime? expiryDate)
        {
            return RemoveItemImplBase(box, expiryDate, b => b.ExpiryDates);
        }

        /// <summary>
        /// With a given expiryDate, the copy is removed only if that date is among the candidates;
        /// otherwise nothing changes and null is returned. Without one, the earliest candidate is
        /// removed, so candidates 09:00 and 11:00 lose 09:00. With no candidates, lowering Count
        /// alone removes a copy that has no expiry. A null result thus means either nothing was
        /// removed or a non-expiring copy was.
        /// </summary>
        private DateTime? RemoveItemImplBase(BmiBox box, DateTime? expiryDate,
                                             System.Func<BmiBox, List<DateTime>> getExpireDates)
        {
            DateTime? expiry = null;
            var expiries = getExpireDates(box);

            if (expiryDate.HasValue)
            {
                if (expiries == null || expiries.Count == 0 || !expiries.Contains(expiryDate.Value))
                    return null;

                expiry = expiryDate.Value;
            }
            else if (expiries != null && expiries.Count > 0)
            {
                expiry = expiries.Min();
            }

            if (expiry.HasValue)
            {
                // List.Remove takes out one occurrence, so two copies with the same expiry leave
                // one at a time.
                box.ExpiryDates.Remove(expiry.Value);
            }
            --box.Count;

            return expiry;
        }

        /// <summary>
        /// Sweeps every box and returns one UserBmiData per copy expiring at or before
        /// NormalizationTime. Emptied boxes stay in BoughtItems, and ItemsChanged is not enqueued
        /// here.
        /// </summary>
        public List<UserBmiData> RemoveAllExpiredItems()
        {
            InitializeIfNeeded();

            List<UserBmiData> items = new List<UserBmiData>();

            foreach (var kv in BoughtItems)
            {
                var typeId = kv.Key;
                var box = kv.Value;

                var dates = RemoveExpiredItemsImpl(box);

                if (dates == null || dates.Count == 0)
                    continue;

                items.AddRange(
                    dates.Select(exp => new UserBmiData(typeId, exp))
                    );
            }

            return items;
        }

        private List<DateTime> RemoveExpiredItemsImpl(BmiBox box)
        {
            if (box.ExpiryDates == null || box.ExpiryDates.Count == 0)
                return null;

            // ToList snapshots the dates before RemoveItemImpl edits ExpiryDates during ForEach.
            // The comparison is inclusive, so dates 08:00, 10:00 and 13:00 at a normalization time
            // of 10:00 remove the first two.
            var dates = box.ExpiryDates.Where(exp => exp <= GameData.NormalizationTime).ToList();

            if (dates.Count == 0)
                return null;

            dates.ForEach(exp => RemoveItemImpl(box, exp));

            return dates;
        }

        /// <summary>
        /// Adds each pack type's count to its stored counter, creating the dictionary or the key on
        /// first use. A null dictionary adds nothing.
        /// </summary>
        public void AddPackItems(Dictionary<int, int> packsItems)
        {
            if (packsItems == null)
                return;

            InitializeIfNeeded();

            var data = GameData.BlackMarketData;

            if (data.CountByBlackMarketPackType == null)
                data.CountByBlackMarketPackType = new Dictionary<int, int>();

            foreach (var kv in packsItems)
            {
                var packType = kv.Key;
                var count = kv.Value;

                if (data.CountByBlackMarketPackType.ContainsKey(packType))
                    data.CountByBlackMarketPackType[packType] += count;
                else
                    data.CountByBlackMarketPackType.Add(packType, count);
            }
        }

        /// <summary>
        /// Nothing is subtracted until HasPackItems has checked every requested count. A shortfall
        /// in any pack type therefore leaves all counters unchanged and returns false. A null
        /// request counts as success.
        /// </summary>
        public bool TryRemovePackItems(Dictionary<int, int> packsItems)
        {
            if (packsItems == null)
                return true;

            var data = GameData.BlackMarketData;

            if (data == null)
                return false;

            if (!HasPackItems(packsItems))
                return false;

            foreach (var kv in packsItems)
            {
                var packType = kv.Key;
                var count = kv.Value;

                data.CountByBlackMarketPackType[packType] -= count;
            }

            return true;
        }

        /// <summary>
        /// Only items with ResourcesData are tracked. Each purchase appends the id, so an id can
        /// appear several times and each entry counts in BoughtResourceItemsCount.
        /// </summary>
        public void IncrementResourcePacksIfNeed(BlackMarketItem item)
        {
            if (item.ResourcesData == null)
                return;

            if (CommonData.BoughtResourceKitIds == null)
                CommonData.BoughtResourceKitIds = new List<int>();

            CommonData.BoughtResourceKitIds.Add(item.Id);
            ResourcePacksLimitChanged.Enqueue();
        }

        /// <summary>
        /// List.Remove drops a single occurrence of the id. ResourcePacksLimitChanged is enqueued
        /// even when the id was absent.
        /// </summary>
        public void DecrementResourcePacksIfNeed(BlackMarketItem item)
        {
            if (item.ResourcesData == null)
                return;

            if (CommonData.BoughtResourceKitIds == null)
                CommonData.BoughtResourceKitIds = new List<int>();

            CommonData.BoughtResourceKitIds.Remove(item.Id);
            ResourcePacksLimitChanged.Enqueue();
        }

        /// <summary>
        /// Creates the counter dictionary and the id's entry on first use.
        /// </summary>
        public void IncrementPurchaseCount(int id, int count)
        {
            var purchaseCounts = GameData.BlackMarketData.PurchaseCountById;
            if (purchaseCounts == null) GameData.BlackMarketData.PurchaseCountById = purchaseCounts = new Dictionary<int, int>();
            if (purchaseCounts.ContainsKey(id))
                purchaseCounts[id] += count;
            else
                purchaseCounts.Add(id, count);
        }

        /// <summary>
        /// Lowers the counter but never below zero: a stored 3 with a count of 5 gives 0. An id
        /// without a counter is left alone.
        /// </summary>
        public void DecrementPurchaseCount(int id, int count)
        {
            int current;
            var dict = GameData.BlackMarketData.PurchaseCountById;
            if (dict == null || !dict.TryGetValue(id, out current)) return;
            var dec = Math.Min(current, count);
            dict[id] -= dec;
        }

        /// <summary>
        /// BoughtItems stays null until both BlackMarketData and BoxesItems exist, so writers call
        /// this before touching boxes.
        /// </summary>
        private void InitializeIfNeeded()
        {
            if (GameData.BlackMarketData == null)
            {
                GameData.BlackMarketData = new UserBlackMarketData();
            }

            if (GameData.BlackMarketData.BoxesItems == null)
            {
                GameData.BlackMarketData.BoxesItems = new Dictionary<int, BmiBox>();
            }
        }
    }
}
