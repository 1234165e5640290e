/*
 * Works out shop prices in gold and other resources: level prices, instant-finish prices for
 * buildings, research, troop orders and queues, skills, dragon abilities, healing, external
 * buildings and alliance work, plus black market, resurrection, experience and tower prices. Most
 * time-based prices pass remaining hours, often minus a free window, to CalcBoostPrice. That
 * method reads a per-hour rate from a breakpoint curve in StaticData, multiplies it by the hours,
 * clamps the result and rounds it up to a multiple of 5. RemoveDragonBonusIfNeed can first stretch
 * the remaining time by the dragon's share of acceleration. The User wrapper and ConstructionData
 * are set in the constructor. ResurrectionPrices is only read here, so it must be filled before a
 * resurrection price is asked for.
 */
namespace Assets.Core.Model.Gameplay.Shop
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using global::Assets.Core.Dependencies.Logging;
    using global::Assets.Core.Model.Common.Collections;
    using global::Assets.Core.Model.Common.Settings;
    using global::Assets.Core.Model.Gameplay.Alliances.Cities.Data;
    using global::Assets.Core.Model.Gameplay.Common;
    using global::Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
    using global::Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
    using global::Assets.Core.Model.Gameplay.Common.SceneObjects;
    using global::Assets.Core.Model.Gameplay.Dragon.Data;
    using global::Assets.Core.Model.Gameplay.Effects;
    using global::Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
    using global::Assets.Core.Model.Gameplay.Locations;
    using global::Assets.Core.Model.Gameplay.Locations.Towers;
    using global::Assets.Core.Model.Gameplay.Normalization;
    using global::Assets.Core.Model.Gameplay.Quests.Data;
    using global::Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
    using global::Assets.Core.Model.Gameplay.Skills;
    using global::Assets.Core.Model.Gameplay.Static;
    using global::Assets.Core.Model.Gameplay.Static.Data;
    using global::Assets.Core.Model.Gameplay.Troops;
    using global::Assets.Core.Model.Gameplay.Units;
    using global::Assets.Core.Model.Gameplay.Users;
    using global::Assets.Core.Model.Gameplay.Users.Data;

    public class ShopWrapperReadOnly
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Evaluated once at type initialization from the StaticData current at that moment. The
        /// extra 0.9 seconds widens the free window, so with 5 configured minutes a remaining
        /// 5:00.8 still compares as free and 5:01 does not.
        /// </summary>
        public static readonly TimeSpan FreeBoostMinutes =
            TimeSpan.FromMinutes(StaticData.Current.FreeBoostMinutes) + TimeSpan.FromSeconds(0.9);

        /// <summary>
        /// Gold per hour used instead of InstantTroopsOrderPricePerHour for every troop type in
        /// EarlyIncubatorUnits, in order, queue and healing prices.
        /// </summary>
        private const double EarlyIncubatorUnitsGoldPrice = 22;

        /// <summary>
        /// Holds both the regular and the Gold variant of each of the four types, so either form
        /// gets the special hourly rate.
        /// </summary>
        private static readonly TroopsTypeId[] EarlyIncubatorUnits =
        {
            TroopsTypeId.EarlyIncubatorUnit1,
            TroopsTypeId.EarlyIncubatorUnit1Gold,
            TroopsTypeId.EarlyIncubatorUnit2,
            TroopsTypeId.EarlyIncubatorUnit2Gold,
            TroopsTypeId.EarlyIncubatorUnit3,
            TroopsTypeId.EarlyIncubatorUnit3Gold,
            TroopsTypeId.EarlyIncubatorUnit4,
            TroopsTypeId.EarlyIncubatorUnit4Gold
        };

        /// <summary>
        /// Supplies construction ticks and the acceleration percentages that
        /// RemoveDragonBonusIfNeed weighs against the dragon bonus.
        /// </summary>
        protected ConstructionData ConstructionData;

        protected UserWrapper User;

        /// <summary>
        /// Gold per unit keyed by the regular troop type id; callers convert with ToRegular before
        /// the lookup, and a missing key throws.
        /// </summary>
        protected Dictionary<int, double> ResurrectionPrices;

        #region Constructor

        protected ShopWrapperReadOnly(User user, UserWrapper wrapper)
        {            
            User = wrapper;
            ConstructionData = user.GameData.ConstructionData.MustBeUpdatable();
        }

        #endregion

        #region Calculate prices

        /// <summary>
        /// В основном играет роль в определении цены постройки здания, исследования
        /// или постройки юнита. Ни как не влияет на ускорение построек. Ускорения считаются
        /// в отдельных методах.
        /// </summary>
        public Resources GetInstantPrice(SceneObjectType sot, int nextLevel)
        {
            // For troops, the price comes from the first level info whatever nextLevel is. Null
            // comes back when there is no saleable info or no level infos.
            if (sot.IsTroop)
            {
                if (sot.SaleableInfo == null || EnumerableUtility.IsNullOrEmpty(sot.SaleableInfo.LevelInfos))
                {
                    return null;
                }

                var info = sot.SaleableInfo.LevelInfos[0];

                return info.InstantPrice.Clone();
            }

            // The count of existing buildings of this type goes into the tick calculation.
            // Non-buildings pass 0.
            var buildings = sot.IsBuilding ? User.Sector.GetBuildingsByType(sot.Id).Count() : 0;

            // Ticks are asked for with nextLevel - 1, so pricing level 3 passes 2.
            var level = nextLevel - 1;
            var ticks = ConstructionData.GetConstructionTicks(sot, level, buildings, true);
            var constructionTime = TimeSpan.FromTicks(ticks);
            return GetInstantPrice(sot, nextLevel, constructionTime);
        }

        /// <summary>
        /// Цена ускорения.
        /// </summary>
        private Resources GetInstantPrice(SceneObjectType sot, int nextLevel, TimeSpan constructionTime)
        {
            // Only buildings and technologies get a time-based price; any other non-troop type
            // gets null.
            if (!sot.IsBuilding && !sot.IsTechnology)
            {
                return null;
            }

            // A zero construction time gives 0 gold directly. Going through the curve would
            // instead be clamped up to InstantObjectMinPrice.
            if (Math.Abs(constructionTime.TotalSeconds) <= double.Epsilon)
            {
                return Resources.FromGoldMoney(0);
            }
            
            // The free minutes here exclude the 0.9-second margin. The result can be negative:
            // with 3 minutes and a 5-minute window, the hours come out near -0.033. The curve then
            // gives its first rate, the product is negative, and NormalizePrice raises it to
            // InstantObjectMinPrice.
            var lastFreeMinutes = constructionTime - TimeSpan.FromMinutes(StaticData.Current.FreeBoostMinutes);

            var lastHours = lastFreeMinutes.TotalHours;

            var levelInfo = sot.SaleableInfo.GetLevelInfo(nextLevel);

            var levelPrice = levelInfo.Price;

            var boostPrice = CalcBoostPrice(lastHours, levelInfo.IsAdditionalLevel);

            if (!levelInfo.IsAdditionalLevel)
            {
                // Regular levels use the capped curve, then BoostMaxLimit when it is positive.
                // Additional levels keep the uncapped result from the line above.
                boostPrice = CalcBoostPrice(lastHours);
                if (StaticData.Current.BoostMaxLimit > 0)
                {
                    boostPrice = Math.Min(boostPrice, StaticData.Current.BoostMaxLimit);
                }
            }

            // The resource part is uranium plus titanite plus money in crystals, scaled by
            // ConstrCoef. Construction items are added after that scaling, so ConstrCoef does not
            // touch them. Example: boost 100 with BoostCoef 1.5 gives 150. Resources 1000 at 0.01
            // with ConstrCoef 2 give 20, plus 3 items at 4 gives 32. The total is (150 + 32) ×
            // TotalCoef.
            var resourcePrice = (levelPrice.Uranium + levelPrice.Titanite + levelPrice.Money) *
                StaticData.Current.CrystalsPerResourceUnit;

            // The cap from BoostMaxLimit was applied before this coefficient, so the final boost
            // part can exceed the limit when BoostCoef is above 1.
            boostPrice *= StaticData.Current.BoostCoef;
            resourcePrice *= StaticData.Current.ConstrCoef;

            if (levelPrice.ConstructionItems > 0)
            {
                resourcePrice += levelPrice.ConstructionItems * StaticData.Current.CrystalsPerConstructionItem;
            }

            return Resources.FromGoldMoney((boostPrice + resourcePrice) * StaticData.Current.TotalCoef);
        }

        /// <summary>
        /// The per-unit instant price is scaled by count first and then by the black market
        /// discount percent. It is then held to at least 1 gold and rounded. Non-troop types, and
        /// troops with no level info, give null.
        /// </summary>
        public Resources GetInstantTroopsPrice(SceneObjectType troopsType, long count)
        {
            if (!troopsType.IsTroop)
            {
                return null;
            }

            // На черном рынке теперь есть черный разлом и продается за валюту -
            // узнать цену одного тоже просто - переводим количество в единицы постройки, умножаем на цену одной единицы.               
            var instantPrice = GetInstantPrice(troopsType, 1);

            if (instantPrice == null)
            {
                return null;
            }

            instantPrice.Scale(count);
            instantPrice.Scale((100 - User.GlobalEvents.StaticDiscounts.BlackMarket) / 100);
            instantPrice.ThresholdMin(Resources.FromGoldMoney(1));
            return instantPrice.Round();
        }

        public Resources GetPrice(SceneObjectType sot, int level, bool withOffers = true)
        {
            // With offers on, two type ids can return a fixed 5 gold: 506 while
            // BuildRobotWithDiscount is set, and 122 while the sector has no building of that
            // type. Passing withOffers false always reads the level table.
            if (sot.BuildingInfo != null && withOffers)
            {
                if (sot.Id == 506)
                {
                    if (ConstructionData.BuildRobotWithDiscount)
                    {
                        return Resources.FromGoldMoney(5);
                    }
                }

                if (sot.Id == 122 && !User.Sector.HasAnyBuilding(sot.Id))
                {
                    return Resources.FromGoldMoney(5);
                }
            }

            // An undefined level gives null rather than a zero price.
            var saleableInfo = sot.SaleableInfo.GetLevelInfo(level);

            if (saleableInfo == null)
            {
                return null;
            }
            var price = saleableInfo.Price.Clone();
            if (sot.Id == 108 || sot.Id == 109)//banks and warehouses
            {
                var banksOrWarehouses = User.Sector.GetBuildingsByType(sot.Id).ToList();
                // The coefficient applies once there are two or more of the type, or when the only
                // one is at its max level. A single building below max level pays the base price.
                if (banksOrWarehouses.Count > 1 || (banksOrWarehouses.Count == 1 && banksOrWarehouses[0].Level == banksOrWarehouses[0].MaxLevel))
                {
                    price.Scale(StaticData.Current.BankAndWarehousePriceAndTimeCoef);
                }
            }
            return price;
        }

        /// <summary>
        /// Gives 0 for a level the saleable info does not define.
        /// </summary>
        public int GetConstructionBlockPrice(SceneObjectType sot, int level)
        {
            var saleableInfo = sot.SaleableInfo.GetLevelInfo(level);

            if (saleableInfo == null)
            {
                return 0;
            }

            return saleableInfo.ConstructionBlockPrice;
        }

        /// <summary>
        /// Sums the counts of BlackMarketPackItem requirements per pack type id. Two entries for
        /// the same type with counts 2 and 3 give 5. The result is null rather than empty when
        /// there are no such requirements.
        /// </summary>
        public Dictionary<int, int> GetBlackMarketPacksPrice(SceneObjectType type, int level)
        {
            Dictionary<int, int> priceInPacks = null;

            var requiredObjects = type.SaleableInfo.GetLevelInfo(level).RequiredObjects;
            if (requiredObjects != null)
            {
                foreach (var ro in requiredObjects)
                {
                    if (ro == null || ro.RequiredType != RequiredType.BlackMarketPackItem)
                    {
                        continue;
                    }

                    if (priceInPacks == null)
                    {
                        priceInPacks = new Dictionary<int, int>();
                    }

                    if (priceInPacks.ContainsKey(ro.TypeId))
                    {
                        priceInPacks[ro.TypeId] += ro.Count;
                    }
                    else
                    {
                        priceInPacks.Add(ro.TypeId, ro.Count);
                    }
                }
            }

            return priceInPacks;
        }

        /// <summary>
        /// Needed experience is capped at SaleableExperienceMaxCount and priced per point. The
        /// price is then raised to the minimum and rounded up to a multiple of 10. Example: 293
        /// points at 0.5 is 146.5, which becomes 150.
        /// </summary>
        public Resources GetExperiencePrice()
        {
            var s = AppModel.Settings.Features.BlackMarket;
            
            long neededExperience = User.Experience.GetNeededExperience();
            bool maxPriceChecked = neededExperience > s.SaleableExperienceMaxCount;
            var neededExperienceForSale = neededExperience;
            if (maxPriceChecked)
            {
                neededExperienceForSale = s.SaleableExperienceMaxCount;
            }
            var price = s.SaleableExperienceCrystalPrice*neededExperienceForSale;
            
            if (price < s.SaleableExperienceMinPrice)
            {
                price = s.SaleableExperienceMinPrice;
            }
            
            var newPrice = Math.Ceiling(price/10)*10;

            return Resources.FromGoldMoney(newPrice);            
        }

        public AllianceResources GetAllianceTechPrice(AllianceCityTechnologyType type, int level)
        {
            // Levels are 1-based, so level 1 reads entry 0. Zero, negative or too-high levels, and
            // missing data, give null.
            if (type == null || type.LevelInfos == null || level <= 0 || level > type.LevelInfos.Count)
            {
                return null;
            }

            var price = type.LevelInfos[level - 1].AllianceTechPointsPrice;
            return AllianceResources.FromTechPoints(price);
        }

        public AllianceResources GetAllianceCityPrice(int level)
        {
            var data = StaticData.Current.AllianceCityData;
            // Same 1-based level rule as the technology price. The price comes from the city
            // level's UpgradePriceCash.
            if (data == null || data.CityLevelInfos == null || level <= 0 || level > data.CityLevelInfos.Count)
            {
                return null;
            }

            var price = data.CityLevelInfos[level - 1].UpgradePriceCash;
            return AllianceResources.FromCash(price);
        }

        public bool IsFreeBoost(TimeSpan lefTime)
        {
            // Uses the widened window, so a time up to 0.9 seconds over the configured minutes
            // counts as free.
            return lefTime <= FreeBoostMinutes;
        }

        /// <summary>
        /// Looks up the live object by id for each boost type and hands it to the matching price
        /// method. A missing id or an unlisted type gives null. Several cases cast the long id to
        /// int. Both queue cases read the id as a TroopsGroupId.
        /// </summary>
        public Resources GetInstantObjectPrice(BoostTypeId typeId, long? objectId)
        {
            if (!objectId.HasValue)
            {
                return null;
            }

            switch (typeId)
            {
                case BoostTypeId.InstantBuilding:
                    return GetInstantObjectBoostPrice(User.Sector.GetBuilding(objectId.Value));

                case BoostTypeId.InstantTechnology:
                    return GetInstantObjectBoostPrice(User.Technologies[(int)objectId.Value]);

                case BoostTypeId.InstantTroopsOrder:
                    return GetInstantTroopsOrderPrice(User.Troops.Factory.GetOrder(objectId.Value));

                case BoostTypeId.InstantTroopsQueue:
                case BoostTypeId.InstantTroopsQueueAvailable:
                    return GetInstantTroopsQueuePrice(User.Troops.Factory.GetOrders((TroopsGroupId)(int)objectId.Value));

                case BoostTypeId.DailyQuest:
                    return GetInstantDailyQuestPrice(User.Quests.GetStateByQuestId((int)objectId.Value));

                case BoostTypeId.InstantSkill:
                    return GetInstantSkillBoostPrice(User.Skills[(int)objectId.Value]);

                case BoostTypeId.InstantItemPowdering:
                case BoostTypeId.InstantInventoryItem:
                    return GetInstantObjectBoostPrice(User.Inventory.GetInventoryItem(objectId.Value));

                case BoostTypeId.InstantDragonAbility:
                    return GetInstantDragonAbilityBoostPrice(User.Dragon.GetAbility((int)objectId.Value));

                case BoostTypeId.InstantHospital:
                    // The healing entry is matched by comparing its Id with the nullable id. No
                    // match passes null, which gives an empty Resources.
                    return GetHealingGoldPrice(User.Troops.Healing.Find(th => th.Id == objectId));

                case BoostTypeId.InstantExternalBuilding:
                    return GetInstantExternalBuildingBoostPrice(User.ExternalBuildings.GetBuildingById((int)objectId.Value));

                default:
                    return null;
            }
        }

        /// <summary>
        /// Ускорить задания ежедневных квестов
        /// </summary>
        /// <param name="state">ежедневный квест которого ускоряют</param>
        public Resources GetInstantDailyQuestPrice(QuestState state)
        {
            // The hours to the deadline go straight into the curve. There is no free window and no
            // BoostMaxLimit, only the curve's own InstantObjectMaxPrice.
            if (state.TimeDeadline == null)
            {
                throw new ArgumentException("can't calculate price without deadline time");
            }

            var timeLeftToDeadline = state.TimeDeadline.Value - AppModel.ServerTime.UtcNow;

            return Resources.FromGoldMoney(CalcBoostPrice(timeLeftToDeadline.TotalHours));
        }

        public Resources GetInstantTroopsOrderPrice(TroopsOrder order)
        {
            if (order == null)
            {
                return null;
            }

            // The code treats these ticks as time per unit, since the result is multiplied by unit
            // counts below.
            var constructionTime = TimeSpan.FromTicks(ConstructionData.GetConstructionTicks(order));

            constructionTime = RemoveDragonBonusIfNeed(BoostTypeId.InstantTroopsOrder, constructionTime, order.TypeId);

            var timeInMinutes = constructionTime.TotalMinutes;

            double timeLeftInQueueInMinutes;
            // A started order is priced from its start time plus per-unit time for each pending
            // unit, minus now. Example: 2 minutes per unit, 10 pending, started 5 minutes ago
            // gives 15 minutes. An order that has not started uses per-unit time × TotalCount.
            if (order.ConstructionInfo.ConstructionStartTime.HasValue)
            {
                timeLeftInQueueInMinutes = (order.ConstructionInfo.ConstructionStartTime.Value
                    .AddMinutes(timeInMinutes * order.PendingCount) - AppModel.ServerTime.UtcNow).TotalMinutes;
            }
            else
            {
                timeLeftInQueueInMinutes = timeInMinutes * order.TotalCount;
            }

            var pricePerHour = EarlyIncubatorUnits.Contains((TroopsTypeId)order.TypeId)
                ? EarlyIncubatorUnitsGoldPrice
                : StaticData.Current.InstantTroopsOrderPricePerHour;

            // Example: 15 minutes at 22 per hour gives 5.5 gold before the minimum and rounding.
            var priceInGoldMoney = timeLeftInQueueInMinutes / 60d * pricePerHour;

            var minTroopsOrderPrice = StaticData.Current.InstantTroopsOrderMinPrice;
            if (priceInGoldMoney < minTroopsOrderPrice)
            {
                priceInGoldMoney = minTroopsOrderPrice;
            }

            return Resources.FromGoldMoney(priceInGoldMoney).Round();
        }

        public Resources GetInstantTroopsQueuePrice(TroopsOrder[] orders)
        {
            if (orders == null || orders.Length == 0)
            {
                return null;
            }

            // Every order in the group adds its own time-based gold. The
            // InstantTroopsOrderMinPrice floor is applied once to the total, not to each order.
            var pendingOrdersCount = orders.Length;
            var queuePrice = new Resources();
            foreach (var pendingOrder in orders.Take(pendingOrdersCount))
            {
                var constructionTime = TimeSpan.FromTicks(ConstructionData.GetConstructionTicks(pendingOrder));

                // The dragon bonus is looked up with the queue boost type and this order's troop
                // type, as in the single-order price.
                constructionTime = RemoveDragonBonusIfNeed(BoostTypeId.InstantTroopsQueue, constructionTime,
                    pendingOrder.TypeId);

                var timeInMinutes = constructionTime.TotalMinutes;

                double timeLeftInQueueInMinutes;
                if (pendingOrder.ConstructionInfo.ConstructionStartTime.HasValue)
                {
                    timeLeftInQueueInMinutes = (pendingOrder.ConstructionInfo.ConstructionStartTime.Value
                        .AddMinutes(timeInMinutes * pendingOrder.PendingCount) - AppModel.ServerTime.UtcNow).TotalMinutes;
                }
                else
                {
                    timeLeftInQueueInMinutes = timeInMinutes * pendingOrder.TotalCount;
                }

                var pricePerHour = EarlyIncubatorUnits.Contains((TroopsTypeId)pendingOrder.TypeId)
                    ? EarlyIncubatorUnitsGoldPrice
                    : StaticData.Current.InstantTroopsOrderPricePerHour;
                queuePrice.Add(Resources.FromGoldMoney(timeLeftInQueueInMinutes*pricePerHour/60));
            }
            var minTroopsOrderPrice = StaticData.Current.InstantTroopsOrderMinPrice;
            if (queuePrice.GoldMoney < minTroopsOrderPrice)
            {
                queuePrice.GoldMoney = minTroopsOrderPrice;
            }

            return queuePrice.Round();
        }

        /// <summary>
        /// Remaining time comes from the finish timer. Without a timer it comes from the next
        /// level's ConstructionSeconds, or from ConstructionData ticks when useAcceleration is set.
        /// Time inside the free window is free. The rest is priced on the curve and capped by
        /// BoostMaxLimit unless the level is an additional one.
        /// </summary>
        public Resources GetInstantObjectBoostPrice(SceneObject sceneObject, bool useAcceleration=false)
        {
            if (sceneObject == null)
                return null;

            TimeSpan lastTime;

            var constructionInfo = sceneObject.ConstructionInfo;

            var finishTime = constructionInfo != null ? constructionInfo.ConstructionFinishTime : null;
            var time = finishTime != null ? finishTime.Value - AppModel.ServerTime.UtcNow : default(TimeSpan?);
            if (time != null)
            {
                lastTime = sceneObject.ConstructionInfo.ConstructionFinishTime.Value - AppModel.ServerTime.UtcNow;
            }
            else
            {
                // Это для улучшений юнитов, которые находятся в очереди - у них нет таймера
                var saleableInfo = sceneObject.Type.SaleableInfo.GetLevelInfo(sceneObject.NextLevel);
                if (saleableInfo == null)
                    return null;
                lastTime = !useAcceleration
                    ? TimeSpan.FromSeconds(saleableInfo.ConstructionSeconds)
                    : TimeSpan.FromTicks(this.ConstructionData.GetConstructionTicks(sceneObject));
            }

            // The free-window test runs before the dragon bonus stretches the time, so a stretched
            // time never turns a free boost into a paid one.
            if (lastTime <= ShopWrapperReadOnly.FreeBoostMinutes)
            {
                return Resources.FromGoldMoney(0);
            }

            // Troop objects map to InstantTroopsOrder here but pass no troop type id, so
            // RemoveDragonBonusIfNeed leaves their time unchanged.
            lastTime = RemoveDragonBonusIfNeed(GetBoostTypeId(sceneObject), lastTime);

            // Only the time past the window is charged. Example: 65 minutes left charges just
            // under 1 hour.
            var lastHours = (lastTime - ShopWrapperReadOnly.FreeBoostMinutes).TotalHours;

            var levelInfo = sceneObject.Type.SaleableInfo.GetLevelInfo(sceneObject.NextLevel);

            var isAdditionalLevel = levelInfo != null && levelInfo.IsAdditionalLevel;

            var boostPrice = this.CalcBoostPrice(lastHours, isAdditionalLevel);

            var maxLimit = StaticData.Current.BoostMaxLimit;
            if (!isAdditionalLevel && maxLimit > 0)
            {
                boostPrice = Math.Min(boostPrice, maxLimit);
            }

            return Resources.FromGoldMoney(boostPrice);
        }

        /// <summary>
        /// Priced by the time left as other objects are, with the same free window and cap; null
        /// when the building is not being built.
        /// </summary>
        public Resources GetInstantExternalBuildingBoostPrice(ExternalBuilding building)
        {
            if (building == null || building.ConstructionInfo == null || building.ConstructionInfo.ConstructionFinishTime == null)
                return null;

            var lastTime = building.ConstructionInfo.ConstructionFinishTime.Value - AppModel.ServerTime.UtcNow;
            if (lastTime <= ShopWrapperReadOnly.FreeBoostMinutes)
            {
                return Resources.FromGoldMoney(0);
            }

            var boostPrice = this.CalcBoostPrice((lastTime - ShopWrapperReadOnly.FreeBoostMinutes).TotalHours);
            var maxLimit = StaticData.Current.BoostMaxLimit;
            if (maxLimit > 0)
            {
                boostPrice = Math.Min(boostPrice, maxLimit);
            }

            return Resources.FromGoldMoney(boostPrice);
        }

        /// <summary>
        /// Screws to finish a repair now: the settings' price per minute for each minute left, a
        /// started minute counting whole.
        /// </summary>
        public double GetInstantExternalBuildingBoostScrewsPrice(DateTime finishTime)
        {
            // A finish time already passed gives 0 rather than a negative count. Example: 2.1
            // minutes left charges 3 minutes.
            var minutesLeft = Math.Max(0, Math.Ceiling((finishTime - AppModel.ServerTime.UtcNow).TotalMinutes));
            return minutesLeft * AppModel.Settings.Features.ExternalSlots.BuildingsSettings.UpgradeBoostScrewsPricePerMinute;
        }

        /// <summary>
        /// The kind checks run in this order and the first match wins. The result only picks the
        /// dragon bonus, and null means no adjustment.
        /// </summary>
        private BoostTypeId? GetBoostTypeId(SceneObject so)
        {
            if (so.IsBuilding)
            {
                return BoostTypeId.InstantBuilding;
            }

            if (so.IsTechnology)
            {
                return BoostTypeId.InstantTechnology;
            }

            if (so.IsInventoryItem)
            {
                return BoostTypeId.InstantInventoryItem;
            }

            if (so.IsTroops)
            {
                return BoostTypeId.InstantTroopsOrder;
            }

            return null;
        }

        /// <summary>
        /// Charged per started hour at a flat rate, with no curve and no free window. Example: 1.2
        /// hours to arrival charges 2 hours.
        /// </summary>
        public Resources GetInstantUnitReturnPrice(Unit unit)
        {
            var arrival = unit.StateMovingBack.ArrivalTime;
            var lastHours = (arrival - AppModel.ServerTime.UtcNow).TotalHours;

            return Resources.Scale(StaticData.Current.InstantUnitReturnPricePerHour, Math.Ceiling(lastHours));
        }

        public Resources GetInstantAllianceTechPrice(AllianceCityTechnology technology)
        {
            var allianceTechLevel = technology.ConstructionObjInfo;
            // The curve runs with its upper bound off and no free window. A null finish time makes
            // Value throw.
            var lastHours = (allianceTechLevel.ConstructionFinishTime - AppModel.ServerTime.UtcNow)?.TotalHours;
            var resPrice = CalcBoostPrice(lastHours.Value, true);

            return Resources.FromGoldMoney(resPrice);
        }

        public Resources GetInstantAllianceCityPrice(DateTime upgradeFinishTime)
        {
            var uft = upgradeFinishTime;
            var lastHours = (uft - AppModel.ServerTime.UtcNow).TotalHours;
            // Priced like alliance technologies: full remaining hours, uncapped curve, no free
            // window.
            var resPrice = CalcBoostPrice(lastHours, true);

            return Resources.FromGoldMoney(resPrice);
        }

        private Resources GetInstantSkillBoostPrice(Skill skill)
        {
            // A missing finish time is logged and gives an empty Resources instead of throwing.
            if (skill.ConstructionInfo.ConstructionFinishTime == null)
            {
                Log.Warn("Cant get boost price: skill.ConstructionInfo.ConstructionFinishTime is null");
                return new Resources();
            }

            var lastTime = skill.ConstructionInfo.ConstructionFinishTime.Value - AppModel.ServerTime.UtcNow;
            // All remaining hours are charged, with no free window, and the result is capped by
            // BoostMaxLimit when that is positive.
            var lastHours = lastTime.TotalHours;

            var resPrice = CalcBoostPrice(lastHours);

            var maxLimit = StaticData.Current.BoostMaxLimit;
            if (maxLimit > 0)
            {
                resPrice = Math.Min(resPrice, maxLimit);
            }

            return Resources.FromGoldMoney(resPrice);
        }

        private Resources GetInstantDragonAbilityBoostPrice(Ability ability)
        {
            if (ability.ConstructionInfo.ConstructionFinishTime == null)
            {
                Log.Warn("Cant get boost price: ability.ConstructionInfo.ConstructionFinishTime is null");
                return new Resources();
            }


            var lastTime = ability.ConstructionInfo.ConstructionFinishTime.Value - AppModel.ServerTime.UtcNow;
            // Unlike GetInstantObjectBoostPrice, the dragon bonus stretches the time before the
            // free-window test. A stretched time can therefore move out of the free window.
            lastTime = this.RemoveDragonBonusIfNeed(BoostTypeId.InstantDragonAbility, lastTime);

            if (lastTime <= ShopWrapperReadOnly.FreeBoostMinutes)
            {
                return Resources.FromGoldMoney(0);
            }

            var lastHours = (lastTime - ShopWrapperReadOnly.FreeBoostMinutes).TotalHours;
            var resPrice = this.CalcBoostPrice(lastHours);

            var maxLimit = StaticData.Current.BoostMaxLimit;
            if (maxLimit > 0)
            {
                resPrice = Math.Min(resPrice, maxLimit);
            }

            return Resources.FromGoldMoney(resPrice);
        }

        /// <summary>
        /// Gives back the time the work would take without the dragon's share of the total
        /// acceleration. The time is unchanged when the type is null, the dragon feature is off,
        /// dragon or effect data is missing, or the bonus is not positive.
        /// </summary>
        private TimeSpan RemoveDragonBonusIfNeed(BoostTypeId? typeId, TimeSpan duration, int troopsTypeId = -1)
        {
            if (typeId == null)
                return duration;

            if (!AppModel.Settings.Features.Dragon.Enabled || !User.Dragon.HasData || !User.Effect.HasData)
                return duration;

            double bonus = 0;
            double speedupPercents = 0;

            var constructionData = this.ConstructionData;

            if (typeId.Value == BoostTypeId.InstantBuilding)
            {
                bonus = User.Effect.GetPowerEffect(EffectTypeId.DragonConstructionAcceleration);
                speedupPercents = constructionData.BuildingAcceleration;
            }
            else if (typeId.Value == BoostTypeId.InstantTechnology)
            {
                bonus = User.Effect.GetPowerEffect(EffectTypeId.DragonResearchAcceleration);
                speedupPercents = constructionData.ResearchAcceleration;
            }
            else if (typeId.Value == BoostTypeId.InstantDragonAbility)
            {
                bonus = User.Effect.GetPowerEffect(EffectTypeId.DragonAbilitiesResearchAcceleration);
                // For abilities, the whole acceleration is the dragon bonus. The difference below
                // is then 0, and the factor is (100 + bonus) / 100. With a bonus of 25, 60 minutes
                // become 75.
                speedupPercents = bonus;
            }
            else if(troopsTypeId != -1 &&
                    (typeId.Value == BoostTypeId.InstantTroopsOrder ||
                     typeId.Value == BoostTypeId.InstantTroopsQueue ||
                     typeId.Value == BoostTypeId.InstantTroopsQueueAvailable))
            {
                var acceleration = constructionData.TroopsAcceleration;

                var troopsEffects = User.Effect.GetPowerEffectsByTypes(EffectWrapperReadonly.TroopsTrainingBoostEffects);

                if(troopsEffects != null)
                {
                    var awt = StaticData.Current.DragonAbilitiesData.AffectedTroopsTypesByEffect;

                    // Finds the effect whose affected troop list contains this type. More than one
                    // match makes SingleOrDefault throw. No match gives the default key, and a
                    // failed TryGetValue leaves the bonus at 0.
                    var effect = awt
                        .SingleOrDefault(x => x.Value.Contains(troopsTypeId))
                        .Key;

                    troopsEffects.TryGetValue((int)effect, out bonus);

                    speedupPercents = acceleration[troopsTypeId];
                }
            }

            if (bonus > 0)
            {
                var diff = speedupPercents - bonus;

                // Worked example: speedup 50 and bonus 20 give a diff of 30 and a factor of 130 /
                // 150 ≈ 0.867. Dividing 60 minutes by it gives about 69.2 minutes.
                var finalTime = (100 + diff) / (100 + speedupPercents);

                var newInTicks = (long)(duration.Ticks * (1 / finalTime));


                return TimeSpan.FromTicks(newInTicks);
            }

            return duration;
        }

        private double CalcBoostPrice(double timeInHours, bool upperBoundOff = false)
        {
            // The hourly rate depends on the hours themselves, so the price grows along the curve
            // and not linearly. upperBoundOff drops the InstantObjectMaxPrice cap but keeps the
            // minimum.
            return NormalizePrice(CalcPricePerHourSquare(timeInHours) * timeInHours, upperBoundOff);
        }

        /// <summary>
        /// InstantObjectHours and InstantObjectPricePerHour are parallel breakpoint arrays, and the
        /// hours must be ascending. Times at or below the first point, or at or above the last,
        /// take the end rates. A time in any other segment uses a parabola through that segment and
        /// the next point. The last segment uses a straight line.
        /// </summary>
        private double CalcPricePerHourSquare(double timeInHours)
        {
            var instantObjectHours = StaticData.Current.InstantObjectHours;
            var instantObjectPricePerHour = StaticData.Current.InstantObjectPricePerHour;

            var minX = instantObjectHours[0];
            var minY = instantObjectPricePerHour[0];

            var maxX = instantObjectHours[instantObjectHours.Length - 1];
            var maxY = instantObjectPricePerHour[instantObjectPricePerHour.Length - 1];


            if (timeInHours <= minX)
            {
                return minY;
            }
            if (timeInHours >= maxX)
            {
                return maxY;
            }

            // Example with hours [1, 4, 10] and rates [30, 20, 15]: 7 hours falls in the last
            // segment and gives 20 + 3 × (-5) / 6 = 17.5 per hour. The boost price is then 17.5 ×
            // 7 = 122.5, which NormalizePrice rounds to 125 if it lies within the limits.
            for (int i = 1; i < instantObjectPricePerHour.Length; i++)
            {
                if (timeInHours <= instantObjectHours[i])
                {
                    if (i == instantObjectPricePerHour.Length - 1)
                    {
                        return CalcYByTwoPoints(instantObjectHours[i - 1], instantObjectPricePerHour[i - 1],
                                                     instantObjectHours[i], instantObjectPricePerHour[i],
                                                     timeInHours);
                    }
                    return CalcYByThreePoints(instantObjectHours[i - 1], instantObjectPricePerHour[i - 1],
                                                     instantObjectHours[i], instantObjectPricePerHour[i],
                                                     instantObjectHours[i + 1], instantObjectPricePerHour[i + 1],
                                                     timeInHours);
                }
            }

            // Reached only when no breakpoint matched. A NaN time does this, since every
            // comparison with it fails.
            throw new Exception();
        }

        /// <summary>
        /// Straight-line interpolation between two breakpoints. The x values must differ.
        /// </summary>
        private double CalcYByTwoPoints(double x1, double y1, double x2, double y2, double x)
        {
            return (x - x1) * (y2 - y1) / (x2 - x1) + y1;
        }

        /// <summary>
        /// Solves for the parabola a·x² + b·x + c through three points. a comes from eliminating b,
        /// then b and c follow by substitution. All three x values must be distinct, or a
        /// denominator becomes zero.
        /// </summary>
        private double CalcYByThreePoints(double x1, double y1, double x2, double y2, double x3, double y3, double x)
        {
            double a;
            {
                var x1y3 = (y3 - y1) * (x2 - x1);
                var x2y3 = (y2 - y1) * (x3 - x1);
                a = (x1y3 - x2y3) / ((x3 * x3 - x1 * x1) * (x2 - x1) - (x2 * x2 - x1 * x1) * (x3 - x1));
            }
            var b = (y2 - y1 - a * (x2 * x2 - x1 * x1)) / (x2 - x1);
            var c = y1 - a * x1 * x1 - b * x1;
            return a * x * x + b * x + c;
        }

        /// <summary>
        /// Clamped values come back as they are. Only prices inside the range are rounded up to a
        /// multiple of 5, so 122.5 becomes 125. The minimum is checked first, so it wins if it is
        /// ever above the maximum.
        /// </summary>
        private double NormalizePrice(double price, bool upperBoundOff = false)
        {
            var max = upperBoundOff ? double.MaxValue : StaticData.Current.InstantObjectMaxPrice;
            var min = StaticData.Current.InstantObjectMinPrice;

            if (price < min)
            {
                return min;
            }

            if (price > max)
            {
                return max;
            }

            var res = Math.Ceiling(price / 5);
            res *= 5;

            return res;
        }

        public Resources GetHealingPrice(Troops troops, bool instant)
        {
            var price = new Resources();
            if (!instant)
            {
                // Regular healing sums each type's level-1 price times its count.
                // HealingPricePercents is then applied once to the total.
                foreach (var unit in troops.CountByType)
                {
                    // Troops
                    var unitType = StaticData.GetObjectType(unit.Key);

                    // Troops price
                    var resources = GetPrice(unitType, 1);
                    resources.Scale(unit.Value);
                    price.Add(resources);
                }
                price.Scale(AppModel.Settings.Features.Hospital.HealingPricePercents / 100);
            }
            else
            {
                foreach (var unit in troops.CountByType)
                {                   
                    var unitType = StaticData.GetObjectType(unit.Key);                                            
                    // Instant healing rounds each unit's scaled instant price up before
                    // multiplying by the count. A 3-gold unit at 50% becomes 2, so 10 units cost
                    // 20 rather than 15.
                    var resources = unitType.SaleableInfo.LevelInfos[0].InstantPrice.Clone();
                    resources.Scale(AppModel.Settings.Features.Hospital.HealingInstantPricePercents / 100);                    
                    resources.Ceiling();
                    resources.Scale(unit.Value);
                    price.Add(resources);
                }
            }
            return price;
        }

        public Resources GetResurrectionPrice(TroopsTypeId typeId)
        {
            // A type with no entry in ResurrectionPrices throws from the dictionary indexer.
            return Resources.FromGoldMoney(this.ResurrectionPrices[(int)typeId.ToRegular()]);
        }

        public Resources GetResurrectionPrice(Troops troops)
        {
            var res = new Resources();

            var discount = User.GlobalEvents.StaticDiscounts.Resurrection;

            // The two modes round differently. Take a price of 3, a 10% discount and 7 units.
            // Ceiling mode rounds each unit's 2.7 up to 3 and gives 21. The other mode takes 10%
            // off the total of 21 and gives 18.9.
            if (AppModel.Settings.Features.BlackMarket.CeilingPriceRoundingEnabled)
            {
                foreach (var pair in troops.CountByType)
                {
                    res.GoldMoney += GetCeilingRoundedResurrectionPriceByTroops((TroopsTypeId)pair.Key, pair.Value, 1d - (discount/100d));
                }
            }
            else
            {
                foreach (var pair in troops.CountByType)
                {
                    res.GoldMoney += GetResurrectionPrice((TroopsTypeId) pair.Key).GoldMoney*pair.Value;
                }

                if (discount > 0)
                {
                    res.GoldMoney -= res.GoldMoney*discount/ 100d;
                }
            }

            return res;
        }

        private double GetCeilingRoundedResurrectionPriceByTroops(TroopsTypeId typeId, long count, double discount)
        {
            // The discount argument is already the fraction to pay, for example 0.9 for a 10%
            // discount. The discounted single-unit price is rounded up before multiplying by the
            // count.
            return Math.Ceiling(this.ResurrectionPrices[(int)typeId.ToRegular()] * discount) * count;
        }

        public Resources GetHealingGoldPrice(TroopsHealing healing)
        {
            var res = new Resources();

            // Missing healing data, missing start or finish times, and healing already finished
            // all give an empty Resources.
            if (healing == null
                || healing.ConstructionInfo.ConstructionStartTime == null
                || healing.ConstructionInfo.ConstructionFinishTime == null)
            {
                return res;
            }
            
            if(healing.ConstructionInfo.ConstructionFinishTime.Value <= AppModel.ServerTime.UtcNow)
            {
                return res;
            }

            var now = AppModel.ServerTime.UtcNow;
            var remainingHours = (healing.ConstructionInfo.ConstructionFinishTime.Value - now).TotalHours;

            foreach (var healingTroops in healing.Troops.CountByType)
            {
                var priceForOne = EarlyIncubatorUnits.Contains((TroopsTypeId)healingTroops.Key)
                    ? EarlyIncubatorUnitsGoldPrice
                    : StaticData.Current.InstantTroopsOrderPricePerHour;

                // Each troop type is charged remaining hours × hourly rate × unit count and held
                // to at least 1 gold. Example: half an hour at 22 for 4 units gives 44.
                var priceInGoldMoney = remainingHours * priceForOne * healingTroops.Value;

                var priceInResources = Resources.FromGoldMoney(priceInGoldMoney);
                priceInResources.ThresholdMin(Resources.FromGoldMoney(1));
                priceInResources.Round();
                
                res.Add(priceInResources);
            }

            return res;
        }

        public Resources GetBlackMarketPrice(int typeId)
        {
            SceneObjectType sot = StaticData.GetObjectType(typeId);
            if (sot == null)
            {
                return null;
            }

            Resources res = null;
            // Troop prices come from the black market entry for the id, which must match exactly
            // one entry or Single throws. The price is then discounted and held to at least 1
            // gold.
            if (sot.TroopsInfo != null)
            {
                var blm = StaticData.Current.BlackMarketData;
                BlackMarketTroopsType t = blm.TroopTypes.Single(type=>(int)type.TroopsTypeId==typeId);
                res = Resources.Scale(t.Price, (100 - User.GlobalEvents.StaticDiscounts.BlackMarket) / 100);
                res.ThresholdMin(Resources.FromGoldMoney(1));
            }

            // Drawing info overrides any troop price. PricePerPart comes back without rounding.
            // Without it, the price is looked up by technology id, and a missing id yields 0 gold.
            // A type with neither troop nor drawing info gives null.
            if (sot.DrawingInfo != null)
            {
                if (sot.DrawingInfo.PricePerPart != null)
                {
                    return sot.DrawingInfo.PricePerPart.Clone();
                }

                int price;
                StaticData.Current.BlackMarketData.PriceByTechnologyId.TryGetValue(typeId, out price);
                res = Resources.FromGoldMoney(price);
            }
            return res == null ? null : res.Round();
        }

        public Resources GetBlackMarketItemPrice(int typeId)
        {
            return GetBlackMarketItemPrice(StaticData.Current.BlackMarketData.GetType(typeId));
        }

        public Resources GetBlackMarketItemPrice(BlackMarketItem type)
        {
            if (type == null)
            {
                return null;
            }

            if (type.OriginalPrice == null)
            {
                return null;
            }            

            var res = type.OriginalPrice.Clone();

            // Booster and chest discounts each apply when their data is present, so an item with
            // both gets both.
            if (type.BoostData != null)
            {
                res.Scale((100-User.GlobalEvents.StaticDiscounts.Boosters)/100);
            }

            if (type.ChestData != null)
            {
                res.Scale((100 - User.GlobalEvents.StaticDiscounts.Gems) / 100);
            }            

            return res.Round();
        }

        public Resources GetTowerBoostUpgradePrice(Location location)
        {
            var td = location.GameData.TowerData;

            if (td == null)
            {
                throw new ArgumentException("Not a tower", "location");
            }
            
            // Tower levels are 1-based, so the price for the tower's current level is read at
            // Level - 1.
            var levelPrice =
                StaticData.Current.TowerData.UpgradePrice[td.Level - 1]; // берем цену следующего левела
            var price = 0d;

            if (AppModel.Settings.Features.Towers.DelayUpgradeEnabled)
            {
                // Before the delayed upgrade starts, the price is missing capacity times a fixed
                // factor plus 5 gold for each upgrade minute. After it starts, it is 5 gold for
                // each minute left, never negative.
                if (!location.GameData.TowerData.UpgradeFinishTime.HasValue)
                {
                    // вычисляем delta ресурсов которые не скопились за время апгрейда
                    var tu = this.User.Normalization.Time;
                    var resourcesPerLevel = location.GameData.TowerData.Resources ?? new Resources();

                    var totalUpgradeTime = StaticData.Current.TowerData.UpgradeSeconds[td.Level - 1]; // время в секундах
                    var resourcesCap = levelPrice.Capacity() - resourcesPerLevel.Capacity();

                    if (resourcesCap > 0)
                    {
                        price += resourcesCap * 0.0018000000000000002;
                    }

                    var upgradePricePerMinute = totalUpgradeTime / 60; // ходит слух тут надо округлять было в флеше
                    price += upgradePricePerMinute * 5;
                }
                else
                {
                    var timeLeft = (location.GameData.TowerData.UpgradeFinishTime.Value - this.User.Normalization.Time)
                            .TotalMinutes;
                    price += Math.Max(0, timeLeft * 5);
                }
            }
            else
            {
                // Without delayed upgrades, the level's GoldMoney is reduced in proportion to
                // stored capacity over the level's non-gold capacity. Gold 10000 with non-gold
                // capacity 50000 and 25000 stored gives 5000. A result under 5000 is raised to
                // 5000.
                price = levelPrice.GoldMoney - (td.Resources?.Capacity() ?? 0d) / (levelPrice.Capacity() - levelPrice.GoldMoney) * levelPrice.GoldMoney;
                if (price < 5000)
                {
                    price = 5000;
                }
            }

            return Resources.FromGoldMoney(price).RoundAll();
        }

        public Resources GetTowerFortificationBoostPrice(TowerFortification fortification)
        {
            if (fortification == null)
            {
                throw new ArgumentNullException("fortification");
            }

            // A null fortification throws before any data is read. Otherwise its type, finish
            // time, resources and level are passed on.
            return GetTowerFortificationBoostPrice(fortification.TypeId, fortification.FinishUpgradeTime,
                fortification.Resources, fortification.Level);
        }

        public Resources GetTowerFortificationBoostPrice(TowerFortificationTypeId fortTypeId, DateTime? fortUpgdareFinishTime = null, Resources fortResources = null, int fortLevel = 0 )
        {
            // copy-paste from tower method :(
            var price = 0d;

            if (fortUpgdareFinishTime == null)
            {
                // Same formula as the tower's delayed upgrade, with no feature flag. Here the
                // level indexes the level infos directly, and missing resources count as zero
                // capacity.
                var priceInfo = StaticData.Current.TowerData.FortificationLevelInfos[(int)fortTypeId][fortLevel];

                var resourcesCap = priceInfo.Price.Capacity() - (fortResources?.Capacity() ?? 0d);
                if (resourcesCap > 0)
                {
                    price += resourcesCap * 0.0018000000000000002;
                }

                var upgradePricePerMinute = priceInfo.ConstructionSeconds / 60; // ходит слух тут надо округлять было в флеше
                price += upgradePricePerMinute * 5;
            }
            else
            {
                var timeLeft = (fortUpgdareFinishTime.Value - this.User.Normalization.Time).TotalMinutes;
                price += Math.Max(0, timeLeft * 5);
            }

            return Resources.FromGoldMoney(price).RoundAll();
        }

        public SceneObjectType GetRequiredDrawingType(SceneObjectType sot)
        {
            var saleableInfo = sot.SaleableInfo;
            if (saleableInfo == null)
            {
                return null;
            }

            // The level index is the highest built level for buildings and 0 for other types. A
            // building at level 3 reads entry 3. Level-specific requirements take precedence over
            // the type-wide list.
            int level = 0;
            if (sot.IsBuilding)
            {
                level = User.Sector.GetBuildingWithMaxLevel(sot.Id).Level;
            }
            var requiredObjects = saleableInfo.LevelInfos[level].RequiredObjects ?? saleableInfo.RequiredObjects;
            if (requiredObjects == null)
            {
                return null;
            }

            // Returns the first required type that has drawing info, in list order.
            foreach (var ro in requiredObjects)
            {
                var reqIsDrawing = StaticData.GetObjectType(ro.TypeId);
                if (reqIsDrawing.DrawingInfo != null)
                {
                    return reqIsDrawing;
                }
            }

            return null;
        }

        public bool HasRequiredObject(RequiredObject ro)
        {
            var count = ro.Count;

            switch (ro.RequiredType)
            {
                case RequiredType.SceneObject:

                    // A scene-object requirement is met by an active building with the count, an
                    // active technology at the level, or a complete drawing, whichever matches
                    // first.
                    return User.Sector.HasActiveBuilding(ro.TypeId, ro.Level, count) ||
                            User.Technologies.HasActiveTechnology(ro.TypeId, ro.Level) ||
                            User.Drawings.HasCompleteDrawing(ro.TypeId);

                case RequiredType.Achievement:

                    return User.Quests.HasCompletedAchievement(ro.TypeId);

                case RequiredType.BlackMarketPackItem:

                    return User.BlackMarket.HasPackItems((BlackMarketPackType)ro.TypeId, ro.Count);

                default:
                    // Required types without a case here count as met.
                    return true;
            }
        }

        /// <summary>
        /// For buildings and technologies in progress, this returns the seconds elapsed since the
        /// start while that is under 60. It returns null from 60 seconds on. Started 45 seconds ago
        /// gives 45. A missing start time throws.
        /// </summary>
        public int? GetCancelTimeLeftSeconds(SceneObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            if ((obj.BuildingInfo == null && obj.TechnologyInfo == null) || !obj.InProgress)
            {
                return null;
            }

            var seconds = 0;
            if (obj.ConstructionInfo.ConstructionStartTime == null)
                throw new ArgumentNullException("obj", "obj.ConstructionInfo.ConstructionStartTime == null");
            seconds = (int)(AppModel.ServerTime.UtcNow - obj.ConstructionInfo.ConstructionStartTime.Value).TotalSeconds;

            return seconds < 60 ? seconds : (int?) null;
        }

        public int? GetCancelTimeLeftSeconds(Ability obj)
        {
            // Abilities follow the same rule: elapsed seconds under 60 while in progress,
            // otherwise null.
            if (obj == null || obj.ConstructionInfo == null || !obj.ConstructionInfo.IsInProgress)
            {
                return null;
            }

            int seconds;
            if (obj.ConstructionInfo.ConstructionStartTime == null)
                throw new ArgumentNullException("obj", "obj.ConstructionInfo.ConstructionStartTime == null");
            seconds = (int)(AppModel.ServerTime.UtcNow - obj.ConstructionInfo.ConstructionStartTime.Value).TotalSeconds;

            return seconds < 60 ? seconds : (int?)null;
        }

        #endregion
    }
}
