/*
 * Gives a read-only view of a user's black market state and serves as the base of the writable
 * wrapper. The constructor keeps the user's game and common data and builds the ordered applier
 * list that item activation consults. Most queries read GameData.BlackMarketData and treat missing
 * data, dictionaries or boxes as zero, false or null instead of throwing. Item counts include only
 * copies active at GameData.NormalizationTime, through BmiBox.GetAciveCount, while pack counts and
 * purchase counters are plain stored numbers.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Appliers;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket
{
    public abstract class BlackMarketWrapperReadOnly
    {
        /// <summary>
        /// Order matters, because ActivateItem uses the first applier whose IsApplicable accepts an
        /// item.
        /// </summary>
        protected readonly ItemApplier[] Appliers;
        protected readonly UserGameData GameData;
        protected readonly UserCommonData CommonData;
        protected readonly UserWrapper User;

        /// <summary>
        /// Public fields that the writable wrapper enqueues. ItemsChanged follows box changes, and
        /// ResourcePacksLimitChanged follows changes to BoughtResourceKitIds.
        /// </summary>
        public UserEvent ItemsChanged = new UserEvent("BlackMarketWrapper.ItemsChanged");
        public UserEvent ResourcePacksLimitChanged = new UserEvent("BlackMarketWrapper.ResourcePacksLimitChanged");

        /// <summary>
        /// Each applier receives the same UserWrapper and the same GameData object that this
        /// wrapper reads.
        /// </summary>
        protected BlackMarketWrapperReadOnly(User user, UserWrapper wrapper)
        {
            GameData = user.GameData.MustBeUpdatable();
            CommonData = user.GameData.CommonData.MustBeUpdatable();
            User = wrapper;

            Appliers = new ItemApplier[]
            {
                new ConstructionPointsApplier(User, GameData),
                new ConstructionWorkersApplier(User, GameData),

                new ResourceConsumptionApplier(User, GameData),
                new ResourcesApplier(User, GameData),
                new ResourcesBoostApplier(User, GameData),

                new StaticBonusPackApplier(User, GameData),

                new VipActivatorApplier(User, GameData),
                new VipPointsApplier(User, GameData),

                new BluelightApplier(User, GameData),
                new AdditionalRaidLocationsApplier(User, GameData),
                new ResearcherActivationApplier(User, GameData),
                new InventoryDestroyerActivationApplier(User, GameData)
            };
        }

        /// <summary>
        /// Each purchase counter reads 0 while no black market data exists.
        /// </summary>
        public int StrategyTroopsPurchasesCount { get { return GameData.BlackMarketData != null ? GameData.BlackMarketData.StrategyTroopsPurchasesCount : 0; } }
        public int TroopsPurchasesCount { get { return GameData.BlackMarketData != null ? GameData.BlackMarketData.TroopsPurchasesCount : 0; } }
        public int DrawingsPurchasesCount { get { return GameData.BlackMarketData != null ? GameData.BlackMarketData.DrawingsPurchasesCount : 0; } }

        /// <summary>
        /// Counts list entries, so repeated purchases of one kit each count.
        /// </summary>
        public int BoughtResourceItemsCount { get { return CommonData.BoughtResourceKitIds == null ? 0 : CommonData.BoughtResourceKitIds.Count; } }
        /// <summary>
        /// Returns null, not an empty dictionary, when black market data is missing, and the
        /// queries below check for that.
        /// </summary>
        public Dictionary<int, BmiBox> BoughtItems { get { return GameData.BlackMarketData != null ? GameData.BlackMarketData.BoxesItems : null; } }
        public int BoughtLimitedResourceItemsCount
        {
            get
            {
                // Counts bought kit ids whose static resources hold no construction items. Ids
                // unknown to static data are skipped, and duplicates count each time.
                if (CommonData.BoughtResourceKitIds == null) return 0;
                return CommonData.BoughtResourceKitIds.Count(i =>
                {
                    var type = StaticData.Current.BlackMarketData.GetType(i);
                    if (type == null) return false;
                    return type.ResourcesData.Resources.ConstructionItems <= 0;
                });
            }
        }

        /// <summary>
        /// Returns 0 when quest data or its daily part is missing.
        /// </summary>
        public int ResetDailyQuestCount
        {
            get
            {
                if (GameData.QuestData == null) return 0;
                if (GameData.QuestData.DailyData == null) return 0;
                return GameData.QuestData.DailyData.UsedBlackMarketItemResetDailyCount;
            }
        }

        /// <summary>
        /// Returns 0 for an id never purchased or when no counters exist.
        /// </summary>
        public int GetPurchasedItemsCount(int id)
        {
            if (GameData.BlackMarketData == null) return 0;
            var dict = GameData.BlackMarketData.PurchaseCountById;
            int count;
            if (dict == null || !dict.TryGetValue(id, out count)) return 0;
            return count;
        }

        public bool HasItems(int typeId)
        {
            var info = StaticData.Current.BlackMarketData.GetType(typeId);
            // An id unknown to static data reports false instead of throwing.
            if (info == null) return false;
            return HasItems(info);
        }

        public bool HasItems(BlackMarketItem item)
        {
            return GetItemsCount(item.Id) > 0;
        }

        public int GetItemsCount(int typeId)
        {
            var box = GetBmiBox(typeId);
            // Expired copies still kept in the box are not counted.
            return box != null ? box.GetAciveCount(GameData.NormalizationTime) : 0;
        }

        public int GetItemsCount(BlackMarketItem item)
        {
            return item != null ? GetItemsCount(item.Id) : 0;
        }

        /// <summary>
        /// Sums active copies over the boxes the selector accepts, passing it each type id and box.
        /// For example, accepted boxes with 2 and 3 active copies give 5.
        /// </summary>
        public int GetItemsCount(System.Func<int, BmiBox, bool> selector)
        {
            if (BoughtItems == null || BoughtItems.Count == 0)
                return 0;

            var count = 0;

            foreach (var kv in BoughtItems)
            {
                var typeId = kv.Key;
                var box = kv.Value;

                if (!selector(typeId, box)) continue;

                count += box.GetAciveCount(GameData.NormalizationTime);
            }

            return count;
        }

        /// <summary>
        /// Gives the same result as the selector overload with a selector that accepts every box.
        /// </summary>
        public int GetAllItemsCount()
        {
            if (BoughtItems == null || BoughtItems.Count == 0)
                return 0;

            var count = 0;

            foreach (var kv in BoughtItems)
            {
                var box = kv.Value;

                count += box.GetAciveCount(GameData.NormalizationTime);
            }

            return count;
        }

        /// <summary>
        /// The expiry dates of the user's box of the item, past ones included; empty when there is
        /// no box.
        /// </summary>
        public IEnumerable<System.DateTime> ExportBmiExpiration(BlackMarketItem item)
        {
            var box = GetBmiBox(item.Id);
            return box == null || box.ExpiryDates == null ? Enumerable.Empty<System.DateTime>() : box.ExpiryDates;
        }

        /// <summary>
        /// Every caravan capacity boost while the boost is below its maximum, as
        /// BuyCaravansCapacityBoostCmd checks; none after.
        /// </summary>
        public IEnumerable<CaravansCapacityBoostType> AvailableCaravanBoostTypes
        {
            get
            {
                // A null boost counts as below the maximum, so every boost type is offered. A null
                // static list yields an empty sequence, not null.
                var boost = GameData.ConstructionData.CaravanCapacityPercentBoost;
                return boost.HasValue && boost.Value >= StaticData.Current.KnownUsersData.MaxCaravansCapacityBoost
                    ? Enumerable.Empty<CaravansCapacityBoostType>()
                    : StaticData.Current.BlackMarketData.CaravansCapacityBoosts ?? Enumerable.Empty<CaravansCapacityBoostType>();
            }
        }

        /// <summary>
        /// Every extra favourite users boost while the count is below its limit, as
        /// BuyExtraFavoriteUsersCmd checks; none after.
        /// </summary>
        public IEnumerable<ExtraFavoriteUsersBoostType> AvailableExtraFavoriteUsersTypes
        {
            get
            {
                // A null static list yields an empty sequence, not null.
                return User.KnownUsers.ExtraFavoriteUsersCount >= StaticData.Current.KnownUsersData.MaxExtraFavoriteUsersLimit
                    ? Enumerable.Empty<ExtraFavoriteUsersBoostType>()
                    : StaticData.Current.BlackMarketData.ExtraFavoriteUsersBoosts ?? Enumerable.Empty<ExtraFavoriteUsersBoostType>();
            }
        }

        /// <summary>
        /// Returns null when there are no bought items or no box for the type.
        /// </summary>
        public BmiBox GetBmiBox(int typeId)
        {
            if (BoughtItems == null || BoughtItems.Count == 0)
                return null;

            BmiBox result;
            BoughtItems.TryGetValue(typeId, out result);

            return result;
        }

        /// <summary>
        /// True when any active copy belongs to a type with VipActivatorData. Types unknown to
        /// static data never match.
        /// </summary>
        public bool HasVipActivatorItem()
        {
            var count = GetItemsCount((typeId, box) =>
                                          {
                                              var type = StaticData.Current.BlackMarketData.GetType(typeId);
                                              return type != null && type.VipActivatorData != null;
                                          });

            return count > 0;
        }

        /// <summary>
        /// Same check as HasVipActivatorItem, using VipPointsData.
        /// </summary>
        public bool HasVipPointsItem()
        {
            var count = GetItemsCount((typeId, box) =>
                                          {
                                              var type = StaticData.Current.BlackMarketData.GetType(typeId);
                                              return type != null && type.VipPointsData != null;
                                          });

            return count > 0;
        }

        public bool HasSendingTroopsBoostItem()
        {
            var count = GetItemsCount((typeId, box) =>
                                          {
                                              var type = StaticData.Current.BlackMarketData.GetType(typeId);
                                              // Only boost types with a positive SpeedUpCoeficient
                                              // match.
                                              return type != null && type.BoostData != null
                                                  && type.BoostData.SpeedUpCoeficient > 0;
                                          });

            return count > 0;
        }

        /// <summary>
        /// A null request passes, and missing black market data fails. Each key is cast to
        /// BlackMarketPackType and must hold at least its count, so a stored 4 against a requested
        /// 5 fails.
        /// </summary>
        public bool HasPackItems(Dictionary<int, int> packsItems)
        {
            if (packsItems == null)
                return true;

            var data = GameData.BlackMarketData;

            if (data == null)
                return false;

            foreach (var kv in packsItems)
            {
                var packType = (BlackMarketPackType)kv.Key;
                var count = kv.Value;

                if (!HasPackItems(packType, count))
                    return false;
            }

            return true;
        }

        public int GetPackItemsCount(BlackMarketPackType typeId)
        {
            var data = GameData.BlackMarketData;

            if (data == null || data.CountByBlackMarketPackType == null)
                return 0;

            int count;
            // TryGetValue leaves the count at 0 for a pack type never added.
            data.CountByBlackMarketPackType.TryGetValue((int)typeId, out count);

            return count;
        }

        public bool HasPackItems(BlackMarketPackType typeId, int count)
        {
            // The check is inclusive, so holding exactly count packs passes.
            return GetPackItemsCount(typeId) >= count;
        }
    }
}
