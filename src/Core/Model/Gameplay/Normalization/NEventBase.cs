/*
 * Brings a user's state forward to an event's time and holds the shared resource arithmetic that
 * every normalization event uses. Process first moves Time up to fromTime if it lags behind. It
 * then runs PreProcess, the abstract NormalizeResources over fromTime..Time, and PostProcess, so
 * subclasses hook in before or after the resource step. Static helpers compute hourly sector
 * income (CalculateSectorResources) and troop upkeep (CalculateTroopsResources).
 * UpdateLocalStorages and UpdateAccount then credit the mined amounts, and ApplyThreshold clips
 * stocks to their limits and takes the clipped excess back out of the mined tally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;
using Json;

namespace Assets.Core.Model.Gameplay.Normalization
{
	public abstract class NEventBase : INEvent
    {
        /// <summary>
        /// GetCurrentMethod runs inside NEventBase's static initializer here, so the logger is
        /// named for NEventBase even when a subclass writes to it.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Set only by the constructor and by NormalizeTime, which can move it later but never
		/// earlier.
		/// </summary>
		public DateTime Time { get; private set; }

        protected NEventBase(DateTime time)
        {
            Time = time;
        }

        /// <summary>
        /// NormalizeTime must run first because NormalizeResources receives Time as its end point;
        /// a stale Time would give it a negative span.
        /// </summary>
        public void Process(UserEditGuard user, DateTime fromTime)
        {
	        NormalizeTime(user, fromTime);
            PreProcess(user, fromTime);
            NormalizeResources(user, fromTime, Time);
            PostProcess(user, fromTime);
        }

        protected virtual void PreProcess(UserEditGuard user, DateTime fromTime) { }

        protected virtual void PostProcess(UserEditGuard user, DateTime fromTime) { }

        protected void NormalizeTime(UserEditGuard user, DateTime fromTime)
	    {
	        // Example: fromTime 12:00 and Time 11:00 gives a warning, and Time becomes 12:00, so
	        // the resource step then covers zero hours.
	        if (fromTime > Time)
	        {
	            // The log records both times, the user id, the concrete event type and the event
	            // serialized to JSON.
	            Log.WarnFormat("Normalization event is processed with time less than current user's normalization time:\r\n{0} < {1}\r\n\t{2}'\r\n\t{3} {4}",
                    Time, fromTime,
                    user.Id, GetType().Name, JsonMain.ToJsonStr(this));
	            Time = fromTime;
	        }
	    }

        protected abstract void NormalizeResources(UserEditGuard user, DateTime fromTime, DateTime toTime);

        /// <summary>
        /// Returns hourly rates. MiningPerHour holds only positive production, RealPerHour is net
        /// of building consumption, and Limit is storage capacity. The LocalStorageBuildings list
        /// is created only when excludeLocalStorage is true, and only in that case are per-building
        /// shares split off into it.
        /// </summary>
        public static SectorResources CalculateSectorResources(UserReadGuard user, DateTime time, bool excludeLocalStorage = false)
        {
            SectorResources sectorResources = new SectorResources();

            // Fractional extra acceleration from boosts, VIP, dragon effects and alliance bonuses;
            // it is applied on top of building acceleration.
            Resources additionalAcceleration = GetAdditionalAcceleration(user);
            // Computed once for the whole call from the days since the user's last sign-in.
            double miningDegradationKoeff = GetMiningDegradationKoeff(user, time);

            Resources totalConsumption = new Resources();

            // Materialized into an array because it is walked twice, once for acceleration and
            // limits and once for production.
            var activeBuildings = user.Sector.GetActiveBuildings()
                .Select(activeBuilding => new
                {
                    Building = activeBuilding,
                    Info = activeBuilding.Type.BuildingInfo.GetLevelInfo(activeBuilding.Level)
                }).ToArray();

            sectorResources.Limit = new Resources();
            sectorResources.MiningPerHour = new Resources();

            if (excludeLocalStorage)
            {
                sectorResources.LocalStorageBuildings = new List<LocalStorageBuilding>();
            }

            // Each component starts at 1, so building accelerations add to a base multiplier of 1
            // rather than replacing it.
            Resources accelerationSum = new Resources(1, 1, 1, 1);

            foreach (var building in activeBuildings)
            {
                // A broken building adds neither acceleration nor storage limit here, although the
                // second loop has no such check.
                if (building.Building.BuildingInfo != null && building.Building.BuildingInfo.Broken)
                    continue;

                var acceleration = building.Info.MiningAcceleration;
                if (acceleration != null)
                {
                    accelerationSum.Add(acceleration);
                }

                var limit = building.Info.StorageLimit;
                if (limit != null)
                {
                    sectorResources.Limit.Add(limit);
                }
            }

            if (additionalAcceleration == null)
                additionalAcceleration = new Resources();

            // Turns the fractions into multipliers for titanite, uranium and money only; e.g. a
            // 0.25 money bonus gives a factor of 1.25.
            Resources additionalAccelerationK = Resources.FromTUM(1 + additionalAcceleration.Titanite, 1 + additionalAcceleration.Uranium, 1 + additionalAcceleration.Money);
            accelerationSum.Accelerate(additionalAccelerationK);

            sectorResources.RealPerHour = new Resources();
            sectorResources.RealPerHourWithoutStorage = new Resources();

            // Construction bonus resources are treated like one more production source:
            // accelerated, degraded for uranium and titanite, and counted in all three rates.
            if (user.ConstructionData.BonusResources != null && user.ConstructionData.BonusResources.GetAny() > 0)
            {
                Resources bonusResources = user.ConstructionData.BonusResources.Clone(); // Не должно быть отрицательным, если нет - значит в клиенте не заклампили вниз значения
                Resources res = Resources.Accelerate(bonusResources, accelerationSum);
                res.Uranium *= miningDegradationKoeff;
                res.Titanite *= miningDegradationKoeff;
                Resources miningParts = GetMiningParts(res);
                sectorResources.RealPerHourWithoutStorage.Add(res);
                sectorResources.MiningPerHour.Add(miningParts);
                sectorResources.RealPerHour.Add(res);
            }

            foreach (var building in activeBuildings)
            {
                var resources = building.Info.Resources;
                if (resources == null)
                    continue;

                // Cloned so the scaling below does not change the shared level info.
                resources = resources.Clone();
                Resources res = Resources.Accelerate(resources, accelerationSum);

                totalConsumption.Add(GetConsumptionParts(resources));

                // The degradation factor is skipped for a result that IsNegative reports as
                // negative.
                if (res.IsNegative())
                {
                    res.Money *= 1;
                }
                else
                {
                    res.Uranium *= miningDegradationKoeff;
                    res.Titanite *= miningDegradationKoeff;
                }

                Resources miningParts = GetMiningParts(res);
                sectorResources.RealPerHourWithoutStorage.Add(res);
                // The LocalStorageFactor share of this building's positive output goes to the
                // building's own storage, and only the rest reaches the sector. Example: factor
                // 0.3 and 100/h mining gives 30 local and 70 to MiningPerHour, with res capped at
                // 70.
                if (excludeLocalStorage && building.Info.LocalStorageLimit != null)
                {
                    sectorResources.LocalStorageBuildings.Add(
                        new LocalStorageBuilding(
                            building.Building,
                            Resources.Scale(miningParts, AppModel.Settings.Features.LocalStorage.LocalStorageFactor), 
                            building.Info.LocalStorageLimit));
                    miningParts.Scale(1 - AppModel.Settings.Features.LocalStorage.LocalStorageFactor);
                    res.ThresholdMax(miningParts);
                }
                sectorResources.MiningPerHour.Add(miningParts);
                sectorResources.RealPerHour.Add(res);
            }

            // When output is degraded, a floor applies: if degraded uranium or titanite falls
            // below the minimum but the undegraded rate would reach it, the rate is raised to the
            // minimum. Example: minimum 100, factor 0.5 and mining 60 means an undegraded 120, so
            // it is set to 100 and RealPerHour gains 40.
            if (miningDegradationKoeff < 1)
            {
                long minDegradationMiningValue = StaticData.Current.MinDegradationMiningValue;
                long maxDegradationMiningValue = StaticData.Current.MaxDegradationMiningValue;
                if (sectorResources.MiningPerHour.Uranium < minDegradationMiningValue && (sectorResources.MiningPerHour.Uranium / miningDegradationKoeff) >= minDegradationMiningValue)
                {
                    double deltaU = minDegradationMiningValue - sectorResources.MiningPerHour.Uranium;
                    sectorResources.MiningPerHour.Uranium = minDegradationMiningValue;
                    sectorResources.RealPerHour.Uranium += deltaU;
                }

                if (sectorResources.MiningPerHour.Titanite < minDegradationMiningValue && (sectorResources.MiningPerHour.Titanite / miningDegradationKoeff) >= minDegradationMiningValue)
                {
                    double deltaT = minDegradationMiningValue - sectorResources.MiningPerHour.Titanite;
                    sectorResources.MiningPerHour.Titanite = minDegradationMiningValue;
                    sectorResources.RealPerHour.Titanite += deltaT;
                }

                // The cap applies only at 0.25, the deepest level GetMiningDegradationKoeff
                // returns. Any excess over the maximum is removed from both MiningPerHour and
                // RealPerHour.
                if (Math.Abs(miningDegradationKoeff - 0.25) < double.Epsilon)
                {
                    if (sectorResources.MiningPerHour.Uranium > maxDegradationMiningValue)
                    {
                        double deltaU = sectorResources.MiningPerHour.Uranium - maxDegradationMiningValue;
                        sectorResources.MiningPerHour.Uranium = maxDegradationMiningValue;
                        sectorResources.RealPerHour.Uranium -= deltaU;
                    }

                    if (sectorResources.MiningPerHour.Titanite > maxDegradationMiningValue)
                    {
                        double deltaT = sectorResources.MiningPerHour.Titanite - maxDegradationMiningValue;
                        sectorResources.MiningPerHour.Titanite = maxDegradationMiningValue;
                        sectorResources.RealPerHour.Titanite -= deltaT;
                    }
                }
            }

            // если строений, манипулирующих тем или иным ресурсом, не построено, то его количество
            // на складах сектора всегда 1000
            if (Math.Abs(sectorResources.Limit.Uranium) <= double.Epsilon)
            {
                sectorResources.Limit.Uranium = 1000;
            }

            if (Math.Abs(sectorResources.Limit.Titanite) <= double.Epsilon)
            {
                sectorResources.Limit.Titanite = 1000;
            }

            if (Math.Abs(sectorResources.Limit.Money) <= double.Epsilon)
            {
                sectorResources.Limit.Money = 1000;
            }

            if (Math.Abs(sectorResources.Limit.Biochips) <= double.Epsilon)
            {
                sectorResources.Limit.Biochips = 1000;
            }

            // The flat additional storage is added after the 1000 defaults, so it also lifts those
            // defaults. The last three resources get no limit at all.
            var additionalStorage = StaticData.Current.AdditionalStorage;
            sectorResources.Limit.Uranium += additionalStorage;
            sectorResources.Limit.Titanite += additionalStorage;
            sectorResources.Limit.Money += additionalStorage;
            sectorResources.Limit.Biochips += additionalStorage;
            sectorResources.Limit.GoldMoney = double.MaxValue;
            sectorResources.Limit.BlackCrystals = double.MaxValue;
            sectorResources.Limit.ConstructionItems = double.MaxValue;

            return sectorResources;
        }

        /// <summary>
        /// Keeps only the negative money, uranium and titanite parts; biochips are always zero.
        /// </summary>
        private static Resources GetConsumptionParts(Resources r)
        {
            return new Resources(0,
                r.Money < 0 ? r.Money : 0,
                r.Uranium < 0 ? r.Uranium : 0,
                r.Titanite < 0 ? r.Titanite : 0
                );
        }

        /// <summary>
        /// Mirror of GetConsumptionParts: keeps only the positive money, uranium and titanite
        /// parts.
        /// </summary>
        private static Resources GetMiningParts(Resources r)
        {
            return new Resources(0,
                r.Money > 0 ? r.Money : 0,
                r.Uranium > 0 ? r.Uranium : 0,
                r.Titanite > 0 ? r.Titanite : 0
                );
        }

        /// <summary>
        /// Counts whole calendar days, not elapsed hours. Example: last sign-in Monday 23:00 and
        /// time Thursday 01:00 gives 3 days and a factor of 0.75. Two days or fewer, including a
        /// sign-in date later than the time, give 1.
        /// </summary>
        private static double GetMiningDegradationKoeff(UserReadGuard user, DateTime dateTime)
        {
            int deltaDays = (int)(dateTime.Date - user.Stats.LastSignInTime.Date).TotalDays;
            if (deltaDays <= 2)
            {
                return 1;
            }

            if (deltaDays == 3)
            {
                return 0.75;
            }

            if (deltaDays == 4)
            {
                return 0.5;
            }

            return 0.25;
        }

        /// <summary>
        /// Counts the user's home troops plus the troops on each unit that has a payload and no
        /// pending return. On the user's own units every troop counts; on other users' units only
        /// the troops supporting this user count.
        /// </summary>
        public static Resources CalculateTroopsResources(UserReadGuard user)
        {
            Troops.Troops troops = new Troops.Troops();
            troops.AddTroops(user.Troops.Get());
            foreach (var u in user.Units.Get())
            {
                if (u.TroopsPayload == null)
                    continue;
                if (u.StatePendingDepartureBack != null)
                    continue;

                // Собственные отряды
                if (u.OwnerUserId == user.Id)
                {
                    troops.AddTroops(u.TroopsPayload.Troops);
                }
                else
                {
                    var supportTroops = u.TroopsPayload.GetSupportTroops(user.Id);
                    if (supportTroops != null)
                    {
                        troops.AddTroops(supportTroops.Troops);
                    }
                }
            }

            return CalculateTroopsResources(user, troops);
        }

        /// <summary>
        /// Bonuses apply only when the summed consumption is negative; otherwise the result is
        /// zero, so troops never add income. The reductions multiply one after another. Example:
        /// skill 10% plus construction 5% gives ×0.85, a 20% boost gives ×0.8 and a 10% government
        /// bonus gives ×0.9.
        /// </summary>
        public static Resources CalculateTroopsResources(UserReadGuard user, Troops.Troops troops)
        {
            var constructionData = user.ConstructionData;

            var troopsResourcesConsumption = user.Troops.CalculateTroopsConsumption(troops, constructionData.TroopsConsumptionBonuses);

            Resources troopsResources = new Resources();
            Resources sumTroopsResources = troopsResources.Add(troopsResourcesConsumption.Values.ToArray());

            if (sumTroopsResources.IsNegative() || sumTroopsResources.Money < 0)
            {
                double consumptionBonusPercent = 0;
                if (user.Skills.HasSkillData)
                {
                    consumptionBonusPercent += user.Experience.GetResourcesConsumptionBonus();
                }

                // When boosts are disabled, the active consumption boost is ignored and only skill
                // and construction percentages reduce the upkeep.
                if (AppModel.Settings.Features.ConsumptionBoostsEnabled)
                {
                    sumTroopsResources.Scale(1 - (consumptionBonusPercent + constructionData.ConsumptionBonusPercent) / 100);

                    var consumptionBoost = constructionData.GetActiveConsumptionBonusBoost();
                    if (consumptionBoost != null)
                    {
                        sumTroopsResources.Scale(1 - consumptionBoost.BoostPercentage / 100);
                    }
                }
                else
                {
                    consumptionBonusPercent += constructionData.ConsumptionBonusPercent;
                    sumTroopsResources.Scale(1 - consumptionBonusPercent / 100);
                }

                var governmentBonusPercent = user.Alliance.City.Technology.GetResourcesConsumptionBonusPercent();
                sumTroopsResources.Scale(1 - governmentBonusPercent / 100);
            }
            else
            {
                sumTroopsResources = new Resources();
            }

            return sumTroopsResources;
        }

        /// <summary>
        /// Collects percentage bonuses and converts each through AddMiningBoost, so the result is a
        /// fraction to be added to 1 later.
        /// </summary>
        private static Resources GetAdditionalAcceleration(UserReadGuard user)
        {
            Resources miningBoost = user.ConstructionData.GetResourceMiningBoost();

            if (user.Vip.HasData && user.Vip.ActiveState != null)
                AddMiningBoost(miningBoost, user.Vip.GetResourcesMiningBonus());

            if (AppModel.Settings.Features.Dragon.Enabled && user.Dragon.HasData)
            {
                double money = user.Effect.GetPowerEffect(EffectTypeId.DragonMoneyProduction);
                double titanite = user.Effect.GetPowerEffect(EffectTypeId.DragonTitaniteProduction);
                double uranium = user.Effect.GetPowerEffect(EffectTypeId.DragonUraniumProduction);

                if (money > 0 || titanite > 0 || uranium > 0)
                {
                    AddMiningBoost(miningBoost, new Resources(biochips: 0,
                        money: money,
                        uranium: uranium,
                        titanite: titanite,
                        goldMoney: 0, blackCrystals: 0, constructionItems: 0));
                }
            }
            if (AppModel.Settings.Features.AllianceCitiesEnabled)
            {
                var miningBonus = user.Alliance.Tactics.GetResourcesProductionBonus();
                if (miningBonus != null)
                {
                    AddMiningBoost(miningBoost, miningBonus);
                }
            }
            return miningBoost;
        }

        /// <summary>
        /// Scales the passed bonus in place, turning percent into a fraction (15 becomes 0.15), and
        /// then adds it to the running boost.
        /// </summary>
        private static void AddMiningBoost(Resources miningBoost, Resources miningBonus)
        {
            miningBonus.Scale(0.01);
            miningBoost.Add(miningBonus);
        }

        /// <summary>
        /// The change is the net hourly rate times the hours, e.g. 200/h over 1.5 h gives 300; it
        /// is added to the user's resources and returned as the mined amount.
        /// </summary>
        protected static Resources UpdateAccount(UserEditGuard user, SectorResources sectorResources, double hoursToProcess)
        {
            Resources deltaResources = Resources.Scale(sectorResources.RealPerHour, hoursToProcess);

            if (AppModel.Settings.Features.Resources.IncomingLimitDisabled)
            {
                Resources spaceInStorages = sectorResources.Limit.Clone().Withhold(user.Resources.Raw);
                deltaResources.ThresholdMax(spaceInStorages);
            }

            user.Resources.Add(deltaResources);
            return deltaResources;
        }

        protected static void ApplyThreshold(ResourceWrapper resources, SectorResources sectorResources, Resources minedResources)
        {
            // Необходимо считать в double, т.к на переполнении int считается в отрицательные
            Resources storageRemainder = AppModel.Settings.Features.Resources.IncomingLimitDisabled
                ? resources.Threshold(Resources.HugeExceptGoldMoney)
                : resources.Threshold(sectorResources.Limit);
            // The difference between the value returned by Threshold and what remains afterwards
            // is treated as the cut-off excess and taken out of minedResources, so the tally
            // counts only what was kept. Example: 1200 money against a 1000 limit removes 200 from
            // mined money.
            if (storageRemainder.Capacity() > resources.Raw.Capacity())
            {
                storageRemainder.Substract(resources.Raw);
                if (storageRemainder.Money > 0)
                {
                    minedResources.Money -= storageRemainder.Money;
                }
                if (storageRemainder.Uranium > 0)
                {
                    minedResources.Uranium -= storageRemainder.Uranium;
                }
                if (storageRemainder.Titanite > 0)
                {
                    minedResources.Titanite -= storageRemainder.Titanite;
                }
            }

            // Each building's local storage is clipped to between zero and its limit, and any
            // amount cut off is deducted from the mined tally in the same way.
            if (AppModel.Settings.Features.LocalStorage.Enabled)
            {
                foreach (var storageBuilding in sectorResources.LocalStorageBuildings)
                {
                    var localStorage = storageBuilding.Building.BuildingInfo.LocalStorage;
                    if (localStorage == null)
                        continue;

                    var prev = localStorage.Clone();
                    localStorage.Threshold(new Resources(), storageBuilding.Limit);
                    if (prev.Capacity() > localStorage.Capacity())
                    {
                        prev.Substract(localStorage);
                        if (prev.Money > 0)
                        {
                            minedResources.Money -= prev.Money;
                        }
                        if (prev.Uranium > 0)
                        {
                            minedResources.Uranium -= prev.Uranium;
                        }
                        if (prev.Titanite > 0)
                        {
                            minedResources.Titanite -= prev.Titanite;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hours until money reaches zero at the current net rate. Example: 500 money at -100/h
        /// gives 5. The result is 0 with no money and double.MaxValue when the rate is not
        /// negative.
        /// </summary>
        protected static double CalculateZeroHour(ResourceWrapper resources, SectorResources sectorResources)
        {
            double zeroHour = 0;
            if (resources.Raw.Money > 0)
            {
                zeroHour = sectorResources.RealPerHour.Money < 0
                    ? resources.Raw.Money/-sectorResources.RealPerHour.Money
                    : double.MaxValue;
            }
            return zeroHour;
        }

        /// <summary>
        /// Needs the LocalStorageBuildings list that CalculateSectorResources creates only when
        /// excludeLocalStorage is true. Each building's local share over the span goes into its
        /// storage, which is created if absent, and is also added to the mined tally.
        /// </summary>
        protected static void UpdateLocalStorages(SectorResources sectorResources, double hours, 
            Resources minedResources)
        {
            if (!AppModel.Settings.Features.LocalStorage.Enabled)
            {
                return;
            }

            foreach (var storageBuilding in sectorResources.LocalStorageBuildings)
            {
                if (storageBuilding.Limit == null)
                    continue;

                var mined = Resources.Scale(storageBuilding.MiningPerHour, hours);
                var resourceObjectInfo = storageBuilding.Building.BuildingInfo;
                if (resourceObjectInfo.LocalStorage == null)
                {
                    resourceObjectInfo.LocalStorage = new Resources();
                }
                resourceObjectInfo.LocalStorage.Add(mined);
                minedResources.Add(mined);
            }
        }
    }
}
