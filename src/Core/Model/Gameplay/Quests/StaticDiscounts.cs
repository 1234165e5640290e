/*
 * Turns global events into per-type discounts and tells which discount is in force at the current
 * server time. Set rebuilds everything from the active and upcoming event lists, and AddDiscounts
 * gives each discount type its own queue of matching events ordered by start date. Get reads the
 * front of a type's queue and drops expired entries as it goes, so each lookup can change the
 * stored state as the clock moves. The typed properties wrap Get and supply a fallback value.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Static;

namespace Assets.Core.Model.Gameplay.Quests
{
    public class StaticDiscounts
    {
        /// <summary>
        /// One queue per discount type id, with the earliest entry at the front; a type with no
        /// matching events has no key at all.
        /// </summary>
        private readonly Dictionary<int, Queue<Discount>> _discounts;
        /// <summary>
        /// Every event from the last Set, sorted by start date, whatever its discount type.
        /// </summary>
        private readonly List<Discount> _allDiscounts;
        public UserEvent DiscountsChanged = new UserEvent("StaticDiscounts.DiscountsChanged");

        public StaticDiscounts()
        {
            _discounts = new Dictionary<int, Queue<Discount>>();
            _allDiscounts = new List<Discount>();
        }

        /// <summary>
        /// BlackMarket and Resurrection fall back to their static-data values when no discount is
        /// in force; Boosters and Gems fall back to 0.
        /// </summary>
        public double BlackMarket { get { return Get(StaticDiscountTypeId.BlackMarket, StaticData.Current.BlackMarketData.DiscountPercent); } }
        public double Resurrection { get { return Get(StaticDiscountTypeId.Resurrection, StaticData.Current.ResurrectionData.StaticDiscount); } }
        public double Boosters { get { return Get(StaticDiscountTypeId.Boosters, 0.0); } }
        public double Gems { get { return Get(StaticDiscountTypeId.Gems, 0.0); } }

        private double Get(StaticDiscountTypeId typeId, double defaultValue)
        {
            var discount = Get(typeId);
            return discount == null ? defaultValue : discount.Value;
        }

        public List<Discount> GetAll()
        {
            return _allDiscounts;
        }

        /// <summary>
        /// Returns the front discount if it has started and not expired. Expiry is inclusive, so a
        /// discount whose ExpirationTime equals the server time is still returned.
        /// </summary>
        public Discount Get(StaticDiscountTypeId typeId)
        {
            var serverTime = AppModel.ServerTime.UtcNow;
            Queue<Discount> discounts;
            if (!_discounts.TryGetValue((int)typeId, out discounts))
                return null;

            while (true)
            {
                if (discounts.Count == 0)
                    return null;

                var discount = discounts.Peek();
                // A front entry that has not started yet hides every entry behind it, so the
                // result stays null until it starts.
                if (discount.StartTime > serverTime)
                    return null;

                if (discount.ExpirationTime >= serverTime)
                    return discount;

                // Expired entries are removed for good, and only a later Set brings them back.
                discounts.Dequeue();
            }
        }

        public void Set(List<GlobalEvent> active, List<GlobalEvent> upcoming)
        {
            // Both collections are cleared first, so the Dictionary.Add in AddDiscounts never
            // meets an existing key.
            _allDiscounts.Clear();
            _discounts.Clear();
            var allEvents = new List<GlobalEvent>();
            if (active != null) allEvents.AddRange(active);
            if (upcoming != null) allEvents.AddRange(upcoming);

            foreach (var globalEvent in allEvents.OrderBy(e => e.DateFilter.DateFrom))
                _allDiscounts.Add(new Discount(globalEvent));

            AddDiscounts(StaticDiscountTypeId.BlackMarket, allEvents);
            AddDiscounts(StaticDiscountTypeId.Resurrection, allEvents);
            AddDiscounts(StaticDiscountTypeId.Boosters, allEvents);
            AddDiscounts(StaticDiscountTypeId.Gems, allEvents);
        }

        private void AddDiscounts(StaticDiscountTypeId typeId, List<GlobalEvent> allEvents)
        {
            var events = allEvents
                .Where(e => e.GlobalEventStaticDiscountData.TypeIds.Contains((int)typeId))
                .OrderBy(e => e.DateFilter.DateFrom);

            Queue<Discount> discounts = null;
            foreach (var evt in events)
            {
                if (discounts == null) discounts = new Queue<Discount>();
                discounts.Enqueue(new Discount(evt));
            }

            if (discounts != null)
                _discounts.Add((int)typeId, discounts);
        }
    }
}
