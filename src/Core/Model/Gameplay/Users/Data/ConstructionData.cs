/*
 * Keeps a user's derived construction modifiers (build, research, troop and inventory speed-ups,
 * troop queue limits, caravan stats, ally count, bonuses) and the timed mining and consumption
 * boosts, and turns them into construction and destruction durations. UpdateAcceleration
 * recomputes every modifier from the user's buildings, technologies, skills, VIP data and dragon
 * effects. When a speed changes, it first rescales the finish times of work already running, then
 * stores the new values. The remaining public methods read these stored values to time new work,
 * add, prolong or validate boosts, and report the next expiry through GetNextEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Json;

namespace Assets.Core.Model.Gameplay.Users.Data
{
	public class ConstructionData : INormalizable, IUpdatable<ConstructionData>
	{
		/// <summary>
		/// Troop acceleration percentages keyed by troop type id; GetAcceleration reads 0 for an id
		/// that is not present.
		/// </summary>
		[Json("t")]
		public Dictionary<int, double> TroopsAcceleration;

		/// <summary>
		/// Share of troops sent to the bunker, keyed by troop group id and capped at 100 when
		/// recomputed.
		/// </summary>
		[Json("tm")]
		public Dictionary<int, double> TroopsMoveToBunkerPercentage;

		[Json("b")]
		public double BuildingAcceleration;

		[Json("r")]
		public double ResearchAcceleration;

		/// <summary>
		/// Destruction speed bonus for inventory items, keyed by the item's required tier; only
		/// GetAcceleration's destruction path reads it.
		/// </summary>
		[Json("z")]
		public Dictionary<int, double> InventoryPowderAcceleration;

		/// <summary>
		/// Hours-based and count-based queue limits keyed by troop id; both are set to null when no
		/// building grants any limit.
		/// </summary>
		[Json("j")]
		public Dictionary<int, double> TroopsQueueHoursLimit;

		[Json("n")]
		public Dictionary<int, long> TroopsQueueCountLimit;

		[Json("q")]
		public int CaravanQuantity;

		[Json("c")]
		public double CaravanCapacity;

		[Json("p")]
		public int CaravanCapacityPercent;

		/// <summary>
		/// Extra capacity percent that is not recomputed by UpdateAcceleration and is added on top
		/// of the building and VIP percentages.
		/// </summary>
		[Json("pb")]
		public int?  CaravanCapacityPercentBoost;

		[Json("s")]
		public double CaravanSpeed;

		[Json("x")]
		public int CaravanSpeedPercent;

		[Json("a")]
		public int NumberOfAllies;

		[Json("m")]
		public List<ResourceMiningBoost> ResourceMiningBoosts;

		[Json("rc")]
		public List<ResourceConsumptionBonusBoost> ResourceConsumptionBonusBoosts;

		[Json("mr")]
		public bool ResourceMiningBoostAutoRenewal;

		[Json("cr")]
		public bool ResourceMiningBoostAutoRenewalMoney;

		[Json("tr")]
		public bool ResourceMiningBoostAutoRenewalTitanite;

		[Json("ur")]
		public bool ResourceMiningBoostAutoRenewalUranium;

		[Json("br")]
		public bool ResourceConsumptionBonusBoostAutoRenewal;

		[Json("f")]
		public bool BuildTrooperFaster;

		[Json("d")]
		public bool BuildDogFaster;

		[Json("e")]
		public bool BuildReconFaster;

		[Json("i")]
		public bool BuildRobotWithDiscount;

		[Json("w")]
		public int ConstructionWorkersCount;

		[Json("rr")]
		public int RegularResearchersCount;

		[Json("id")]
		public int InventoryDestroyersCount;

		[Json("y")]
		public int ActiveRepairingRobotsCount;

		[Json("k")]
		public double ConsumptionBonusPercent;

		[Json("u")]
		public bool FreeTechnologiesResearched;

		/// <summary>
		/// Expiry times of extra staff; GetNextEvent reports one of these once it lies before the
		/// time asked about.
		/// </summary>
		[Json("aw")]
		public List<DateTime> AdditionalWorkersExpireDateTimes;

		[Json("ar")]
		public List<DateTime> AdditionalResearchersExpireDateTimes;

		[Json("ad")]
		public List<DateTime> AdditionalInvenoryDestroyerExpireDateTimes;

		[Json("tcb")]
		public Dictionary<int, double> TroopsConsumptionBonuses;

		[Json("abr")]
		public Resources BonusResources;

		[Json("dq")]
		public double DailyQuestsBonusCoef;

		[Json("dg")]
		public double DailyQuestsGemDropRateBonus;

		/// <summary>
		/// Finds the next due expiry at or before time, or returns null when nothing is due. Each
		/// helper gets time by ref and lowers it when it finds something earlier, so every later
		/// search only accepts entries no later than what was already found. The checks below run
		/// in reverse of the search order, so the event returned comes from the last search that
		/// succeeded, which holds the earliest time. Example: a mining boost ending at 10:00 and a
		/// consumption boost ending at 09:00 with time 12:00 give a consumption event at 09:00.
		/// </summary>
		public INEvent GetNextEvent(UserEditGuard user, DateTime time)
		{
			var boost = GetNextFinishedMiningBoost(ref time);
			var consumptionBoost = GetNextFinishedConsumptionBoost(ref time);
			var additionalWorkerExpired = GetNextExpiredAdditionalWorker(AdditionalWorkersExpireDateTimes, ref time);
			var additionalResearcherExpired = GetNextExpiredAdditionalWorker(AdditionalResearchersExpireDateTimes, ref time);
			var additionalInventoryDestroyerExpired = GetNextExpiredAdditionalWorker(AdditionalInvenoryDestroyerExpireDateTimes, ref time);
			if (additionalInventoryDestroyerExpired)
				return new NEventAdditionalInventoryDestroyerExpired(time);
			if (additionalResearcherExpired)
				return new NEventAdditionalResearcherExpired(time);
			if (additionalWorkerExpired)
				return new NEventAdditionalWorkerExpired(time);
			if (consumptionBoost != null)
				return new NEventConsumptionBonusBoostFinished(consumptionBoost, time);
			return boost != null ? (INEvent)new NEventBoostFinished(boost, time) : null;
		}

		/// <summary>
		/// Returns the first entry strictly earlier than time in list order and moves time to it;
		/// the list is not sorted here, so this is not necessarily the earliest entry. A null or
		/// empty list returns false and leaves time unchanged.
		/// </summary>
		static bool GetNextExpiredAdditionalWorker(List<DateTime> workers, ref DateTime time)
		{
			if (workers.IsNullOrEmpty())
				return false;
			foreach (var staffExpireDateTime in workers)
			{
				if (staffExpireDateTime >= time)
					continue;
				time = staffExpireDateTime;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Each boost ending at or before the current bound becomes the result and lowers the
		/// bound, so the loop ends with the earliest ending boost; on ties the later one in the
		/// list wins because the test is &lt;=.
		/// </summary>
		ResourceMiningBoost GetNextFinishedMiningBoost(ref DateTime time)
		{
			ResourceMiningBoost result = null;
			foreach (var resourceMiningBoost in ResourceMiningBoosts)
			{
				var until = resourceMiningBoost.Until;
				if (until <= time)
				{
					result = resourceMiningBoost;
					time = until;
				}
			}
			return result;
		}

		/// <summary>
		/// Same earliest-finish search as for mining boosts, over the consumption boosts.
		/// </summary>
		ResourceConsumptionBonusBoost GetNextFinishedConsumptionBoost(ref DateTime time)
		{
			ResourceConsumptionBonusBoost result = null;
			foreach (var consumptionBonusBoost in ResourceConsumptionBonusBoosts)
			{
				var until = consumptionBonusBoost.Until;
				if (until <= time)
				{
					result = consumptionBonusBoost;
					time = until;
				}
			}
			return result;
		}

		/// <summary>
		/// Assigns every collection by reference, so this object and other share the same lists and
		/// dictionaries afterwards. After copying, it queues the mining-boost change notification
		/// and marks the additional effects dirty so that dependent state is refreshed.
		/// </summary>
		public void Update(UserEditGuard user, ConstructionData other)
		{
			TroopsAcceleration = other.TroopsAcceleration;
			TroopsMoveToBunkerPercentage = other.TroopsMoveToBunkerPercentage;
			BuildingAcceleration = other.BuildingAcceleration;
			ResearchAcceleration = other.ResearchAcceleration;
			InventoryPowderAcceleration = other.InventoryPowderAcceleration;
			TroopsQueueHoursLimit = other.TroopsQueueHoursLimit;
			TroopsQueueCountLimit = other.TroopsQueueCountLimit;
			CaravanQuantity = other.CaravanQuantity;
			CaravanCapacity = other.CaravanCapacity;
			CaravanCapacityPercent = other.CaravanCapacityPercent;
			CaravanCapacityPercentBoost = other.CaravanCapacityPercentBoost;
			CaravanSpeed = other.CaravanSpeed;
			CaravanSpeedPercent = other.CaravanSpeedPercent;
			NumberOfAllies = other.NumberOfAllies;
			ResourceMiningBoosts = other.ResourceMiningBoosts;
			ResourceConsumptionBonusBoosts = other.ResourceConsumptionBonusBoosts;
			ResourceMiningBoostAutoRenewal = other.ResourceMiningBoostAutoRenewal;
			ResourceMiningBoostAutoRenewalMoney = other.ResourceMiningBoostAutoRenewalMoney;
			ResourceMiningBoostAutoRenewalTitanite = other.ResourceMiningBoostAutoRenewalTitanite;
			ResourceMiningBoostAutoRenewalUranium = other.ResourceMiningBoostAutoRenewalUranium;
			ResourceConsumptionBonusBoostAutoRenewal = other.ResourceConsumptionBonusBoostAutoRenewal;
			BuildTrooperFaster = other.BuildTrooperFaster;
			BuildDogFaster = other.BuildDogFaster;
			BuildReconFaster = other.BuildReconFaster;
			BuildRobotWithDiscount = other.BuildRobotWithDiscount;
			ActiveRepairingRobotsCount = other.ActiveRepairingRobotsCount;
			ConsumptionBonusPercent = other.ConsumptionBonusPercent;
			FreeTechnologiesResearched = other.FreeTechnologiesResearched;
			ConstructionWorkersCount = other.ConstructionWorkersCount;
			RegularResearchersCount = other.RegularResearchersCount;
			InventoryDestroyersCount = other.InventoryDestroyersCount;
			AdditionalWorkersExpireDateTimes = other.AdditionalWorkersExpireDateTimes;
			AdditionalResearchersExpireDateTimes = other.AdditionalResearchersExpireDateTimes;
			AdditionalInvenoryDestroyerExpireDateTimes = other.AdditionalInvenoryDestroyerExpireDateTimes;
			TroopsConsumptionBonuses = other.TroopsConsumptionBonuses;
			BonusResources = other.BonusResources;
			DailyQuestsBonusCoef = other.DailyQuestsBonusCoef;
			DailyQuestsGemDropRateBonus = other.DailyQuestsGemDropRateBonus;
			user.Construction.ResourceMiningBoostsChanged.Enqueue();
			user.Effect.MarkAsDirtyAdditionalEffects();
		}

		/// <summary>
		/// Combines fields with the multiply-by-397-then-xor pattern, wrapping on overflow in the
		/// default unchecked context; null collections contribute 0. Only the fields listed here
		/// count, so changes to, for example, TroopsConsumptionBonuses, the per-resource
		/// auto-renewal flags or the researcher and destroyer expiry lists leave the hash
		/// unchanged.
		/// </summary>
		public int CalcHash()
		{
			var hash = BuildingAcceleration.GetHashCode();
			hash = (hash*397) ^ ResearchAcceleration.GetHashCode();
			hash = (hash*397) ^ CaravanQuantity;
			hash = (hash*397) ^ CaravanCapacity.GetHashCode();
			hash = (hash*397) ^ CaravanCapacityPercent;
			hash = (hash*397) ^ CaravanCapacityPercentBoost.GetHashCode();
			hash = (hash*397) ^ CaravanSpeed.GetHashCode();
			hash = (hash*397) ^ CaravanSpeedPercent;
			hash = (hash*397) ^ NumberOfAllies;
			hash = (hash*397) ^ ResourceMiningBoostAutoRenewal.GetHashCode();
			hash = (hash*397) ^ ResourceConsumptionBonusBoostAutoRenewal.GetHashCode();
			hash = (hash*397) ^ BuildTrooperFaster.GetHashCode();
			hash = (hash*397) ^ BuildDogFaster.GetHashCode();
			hash = (hash*397) ^ BuildReconFaster.GetHashCode();
			hash = (hash*397) ^ ConstructionWorkersCount;
			hash = (hash*397) ^ ActiveRepairingRobotsCount;
			hash = (hash*397) ^ ConsumptionBonusPercent.GetHashCode();
			hash = (hash*397) ^ FreeTechnologiesResearched.GetHashCode();
			hash = (hash*397) ^ DailyQuestsBonusCoef.GetHashCode();
			hash = (hash*397) ^ DailyQuestsGemDropRateBonus.GetHashCode();
			hash = (hash*397) ^ (InventoryPowderAcceleration == null ? 0 : InventoryPowderAcceleration.CalcHash(kvp => kvp.Value.GetHashCode()));
			hash = (hash*397) ^ (BonusResources == null ? 0 : BonusResources.GetHashCode());
			hash = (hash*397) ^ (ResourceMiningBoosts == null ? 0 : ResourceMiningBoosts.CalcHash(null));
			hash = (hash*397) ^ (ResourceConsumptionBonusBoosts == null ? 0 : ResourceConsumptionBonusBoosts.CalcHash(null));
			hash = (hash*397) ^ (AdditionalWorkersExpireDateTimes == null ? 0 : AdditionalWorkersExpireDateTimes.CalcHash());
			hash = (hash*397) ^ (TroopsAcceleration == null ? 0 : TroopsAcceleration.CalcHash(kvp => kvp.Value.GetHashCode()));
			hash = (hash*397) ^ (TroopsQueueHoursLimit == null ? 0 : TroopsQueueHoursLimit.CalcHash(kvp => kvp.Value.GetHashCode()));
			hash = (hash*397) ^ (TroopsQueueCountLimit == null ? 0 : TroopsQueueCountLimit.CalcHash(kvp => kvp.Value.GetHashCode()));
			hash = (hash*397) ^ (TroopsMoveToBunkerPercentage == null ? 0 : TroopsMoveToBunkerPercentage.CalcHash(kvp => kvp.Value.GetHashCode()));
			return hash;
		}

		/// <summary>
		/// The order matters: the new values are computed first, then running work is rescaled
		/// while the fields still hold the old speeds, and only then are the new speeds stored. If
		/// the fields were overwritten first, every rescale coefficient would come out as 1.
		/// </summary>
		public void UpdateAcceleration(UserEditGuard user, DateTime fromTime)
		{
			var buildingAccel = GetBuildingAcc(user);
			var researchAccel = GetResearchAcc(user);
			var troopsAccel = GetTroopsAcc(user);
			var inventoryPowderAccel = GetInventoryPowderAcc(user);
			UpdateBuildings(user, buildingAccel, fromTime);
			UpdateTechnologies(user, researchAccel, fromTime);
			UpdateTroopsOrders(user, troopsAccel, fromTime);
			UpdateInventoryPowder(user, inventoryPowderAccel, fromTime);
			BuildingAcceleration = buildingAccel;
			ResearchAcceleration = researchAccel;
			TroopsAcceleration = troopsAccel;
			InventoryPowderAcceleration = inventoryPowderAccel;
			TroopsQueueHoursLimit = GetTroopsQueueHoursLimit(user);
			TroopsQueueCountLimit = GetTroopsQueueCountLimit(user);
			TroopsMoveToBunkerPercentage = GetTroopsMoveToBunkerPercentage(user);
			NumberOfAllies = GetNumberOfAllies(user);
			CaravanQuantity = GetCaravanQuantity(user);
			CaravanCapacityPercent = GetCaravanCapacityPercent(user);
			// Capacity is the base capacity plus the technology sum, scaled by the percent and
			// rounded up; for example, 1000 with 15 percent gives ceil(1000 * 1.15) = 1150.
			CaravanCapacity = Math.Ceiling(GetCaravanCapacity(user) * ((100 + CaravanCapacityPercent) / 100d));
			CaravanSpeedPercent = GetCaravanSpeedPercent(user);
			// Speed is the static base speed scaled by the percent; for example, 20 percent gives
			// the base times 1.2.
			CaravanSpeed = StaticData.Current.CaravanSpeed * ((100 + CaravanSpeedPercent) / 100d);
			ConsumptionBonusPercent = GetConsumptionBonusPercent(user);
			BonusResources = GetBonusResources(user);
			DailyQuestsBonusCoef = GetDailyQuestsBonusCoef(user);
			DailyQuestsGemDropRateBonus = GetDailyQuestsGemDropRate(user);
			TroopsConsumptionBonuses = GetTroopsConsumptionBonuses(user);
		}

		/// <summary>
		/// Chooses one acceleration by the type's category, checked in this order: building,
		/// troops, technology, inventory item. Any other type gets 0. Inventory items only get a
		/// value when they are being destroyed and have a required tier; their construction is
		/// never accelerated here.
		/// </summary>
		double GetAcceleration(SceneObjectType type, bool isDestruction)
		{
			double result = 0;
			if (type.BuildingInfo != null)
				result = BuildingAcceleration;
			else if (type.TroopsInfo != null)
				TroopsAcceleration.TryGetValue(type.Id, out result);
			else if (type.TechnologyInfo != null)
				result = ResearchAcceleration;
			else if (type.InventoryItemInfo != null)
			{
				if (type.InventoryItemInfo.RequiredTier != null && isDestruction)
					if (InventoryPowderAcceleration != null)
						InventoryPowderAcceleration.TryGetValue(type.InventoryItemInfo.RequiredTier.Value, out result);
			}
			return result;
		}

		/// <summary>
		/// Every troop type id is seeded with 0 first, so the += from building levels adds onto an
		/// existing key. Buildings still in progress contribute nothing. Skill, technology and
		/// dragon-effect bonuses are then added with add-or-create, so ids missing from the seed
		/// are also accepted there.
		/// </summary>
		static Dictionary<int, double> GetTroopsAcc(UserReadGuard user)
		{
			var result = new Dictionary<int, double>();
			foreach (var type in StaticData.Current.SceneObjectTypes)
				if (type.TroopsInfo != null)
					result[type.Id] = 0;
			foreach (var building in user.Sector.Buildings)
			{
				var buildingTypeInfo = building.Type.BuildingInfo;
				if (buildingTypeInfo == null || building.InProgress)
					continue;
				var levelInfo = building.Type.BuildingInfo.GetLevelInfo(building.Level);
				if (levelInfo?.TroopsAcceleration == null)
					continue;
				foreach (var keyValuePair in levelInfo.TroopsAcceleration)
					result[keyValuePair.Key] += keyValuePair.Value;
			}
			if (user.Skills.HasSkillData)
			{
				var troopsTrainingBonus = user.Experience.GetTroopsTrainingBonus();
				if (troopsTrainingBonus != null)
				{
					foreach (var kvp in troopsTrainingBonus)
					{
						var troopId = kvp.Key;
						var bonus = kvp.Value;
						if (result.ContainsKey(troopId))
							result[troopId] += bonus;
						else
							result.Add(troopId, bonus);
					}
				}
			}
			foreach (var technology in user.Technologies.Get())
			{
				var typeInfo = technology.Type.TechnologyInfo;
				var level = technology.Level;
				if (typeInfo == null || level == 0 || typeInfo.LevelInfos.Length == 0)
					continue;
				var levelInfo = technology.Type.TechnologyInfo.GetLevelInfo(level);
				if (levelInfo?.TroopsConstructionSpeedBonus == null)
					continue;
				foreach (var keyValuePair in levelInfo.TroopsConstructionSpeedBonus)
				{
					var troopId = keyValuePair.Key;
					var bonus = keyValuePair.Value;
					if (result.ContainsKey(troopId))
						result[troopId] += bonus;
					else
						result.Add(troopId, bonus);
				}
			}
			// Dragon effects only count when the feature is enabled and the user has dragon data;
			// each effect's bonus is added to every troop type that the static data maps to that
			// effect, and effects with no mapping are skipped.
			if (AppModel.Settings.Features.Dragon.Enabled && user.Dragon.HasData)
			{
				var troopsTrainingBonusEffects = user.Effect.GetPowerEffectsByTypes(EffectWrapperReadonly.TroopsTrainingBoostEffects);
				var troopsTypesByEffect = StaticData.Current.DragonAbilitiesData.AffectedTroopsTypesByEffect;
				foreach (var kvp in troopsTrainingBonusEffects)
				{
					if (!troopsTypesByEffect.ContainsKey(kvp.Key))
						continue;
					var bonus = kvp.Value;
					var affectedTypes = troopsTypesByEffect[kvp.Key];
					foreach (var affectedType in affectedTypes)
					{
						if (result.ContainsKey(affectedType))
							result[affectedType] += bonus;
						else
							result.Add(affectedType, bonus);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Sums the building acceleration of every built level, then adds the dragon construction
		/// effect when that feature applies.
		/// </summary>
		static double GetBuildingAcc(UserReadGuard user)
		{
			double buildingAcceleration = SumAccelerationBuildings(user, (BuildingLevelInfo bi) => bi.BuildingAcceleration);
			if (AppModel.Settings.Features.Dragon.Enabled && user.Dragon.HasData)
				buildingAcceleration += user.Effect.GetPowerEffect(EffectTypeId.DragonConstructionAcceleration);
			return buildingAcceleration;
		}

		/// <summary>
		/// Sums the research acceleration from buildings, then adds the skill bonus when skill data
		/// exists and the dragon research effect when that feature applies.
		/// </summary>
		static double GetResearchAcc(UserReadGuard user)
		{
			double researchAcceleration = SumAccelerationBuildings(user, (BuildingLevelInfo bi) => bi.ResearchAcceleration);
			if (user.Skills.HasSkillData)
				researchAcceleration += user.Experience.GetTechnologyResearchSpeedBonus(user);
			if (AppModel.Settings.Features.Dragon.Enabled && user.Dragon.HasData)
				researchAcceleration += user.Effect.GetPowerEffect(EffectTypeId.DragonResearchAcceleration);
			return researchAcceleration;
		}

		/// <summary>
		/// Adds each researched technology's powder bonus per required tier; TryGetValue yields 0
		/// for a new tier, so the first bonus is stored as is.
		/// </summary>
		Dictionary<int, double> GetInventoryPowderAcc(UserReadGuard user)
		{
			var result = new Dictionary<int, double>();
			foreach (var technology in user.Technologies.Get())
			{
				var typeInfo = technology.Type.TechnologyInfo;
				var level = technology.Level;
				if (typeInfo == null || level == 0 || typeInfo.LevelInfos.Length == 0)
					continue;
				var levelInfo = technology.Type.TechnologyInfo.GetLevelInfo(level);
				if (levelInfo?.InventoryPowderSpeedBonus == null)
					continue;
				foreach (var keyValuePair in levelInfo.InventoryPowderSpeedBonus)
				{
					var requiredTier = keyValuePair.Key;
					var bonus = keyValuePair.Value;
					double currentValue;
					result.TryGetValue(requiredTier, out currentValue);
					result[requiredTier] = currentValue + bonus;
				}
			}
			return result;
		}

		static Dictionary<int, double> GetTroopsQueueHoursLimit(UserReadGuard user)
		{
			return GetTroopsQueueLimit(user, li => li.TroopsQueueHoursLimit, (i1, i2) => i1 + i2);
		}

		static Dictionary<int, long> GetTroopsQueueCountLimit(UserReadGuard user)
		{
			return GetTroopsQueueLimit(user, li => li.TroopsQueueCountLimit, (i1, i2) => i1 + i2);
		}

		/// <summary>
		/// Merges one limit dictionary per built building, keyed by id, using the given adder for
		/// repeated ids. Returns null rather than an empty map when no building grants any limit,
		/// so callers must treat null as no limit data.
		/// </summary>
		static Dictionary<int, T> GetTroopsQueueLimit<T>(UserReadGuard user, Func<BuildingLevelInfo, Dictionary<int, T>> limitSelector, Func<T, T, T> adder)
		{
			var result = new Dictionary<int, T>();
			foreach (var building in user.Sector.Buildings)
			{
				var buildingTypeInfo = building.Type.BuildingInfo;
				var level = building.Level;
				if (buildingTypeInfo == null || level == 0)
					continue;
				var levelInfo = building.Type.BuildingInfo.GetLevelInfo(level);
				var limit = limitSelector(levelInfo);
				if (limit == null)
					continue;
				foreach (var keyValuePair in limit)
				{
					var id = keyValuePair.Key;
					var value = keyValuePair.Value;
					if (result.ContainsKey(id))
						result[id] = adder(value, result[id]);
					else
						result.Add(id, value);
				}
			}
			return result.Count != 0 ? result : null;
		}

		/// <summary>
		/// Ally count is the sum of the buildings' NumberOfAllies values, using the int overload of
		/// the building sum.
		/// </summary>
		static int GetNumberOfAllies(UserReadGuard user)
		{
			return SumAccelerationBuildings(user, (BuildingLevelInfo bi) => bi.NumberOfAllies);
		}

		static int GetCaravanQuantity(UserReadGuard user)
		{
			return SumAccelerationBuildings(user, (BuildingLevelInfo bi) => bi.CaravanQuantity) +
				SumAccelerationTechnologies(user, (TechnologyLevelInfo ti) => ti.CaravanQuantity);
		}

		/// <summary>
		/// Adds the technologies' CaravanCapacityPercent values to the static base capacity;
		/// UpdateAcceleration applies the percent scaling afterwards.
		/// </summary>
		double GetCaravanCapacity(UserReadGuard user)
		{
			return StaticData.Current.CaravanCapacity +
				SumAccelerationTechnologies(user, (TechnologyLevelInfo ti) => ti.CaravanCapacityPercent);
		}

		/// <summary>
		/// Combines the building percentages, the stored boost when it has a value, and the VIP
		/// bonus when VIP data exists.
		/// </summary>
		int GetCaravanCapacityPercent(UserReadGuard user)
		{
			int sum = SumAccelerationBuildings(user, (BuildingLevelInfo bi) => bi.CaravanCapacityPercent);
			if (CaravanCapacityPercentBoost.HasValue)
				sum += CaravanCapacityPercentBoost.Value;
			if (user.Vip.HasData)
				sum += user.Vip.GetCaravanCapacityBonus();
			return sum;
		}

		static int GetCaravanSpeedPercent(UserReadGuard user)
		{
			return SumAccelerationBuildings(user, (BuildingLevelInfo bi) => bi.CaravanSpeed) +
				SumAccelerationTechnologies(user, (TechnologyLevelInfo ti) => ti.CaravanSpeed);
		}

		static double GetConsumptionBonusPercent(UserReadGuard user)
		{
			return SumAccelerationBuildings(user, (BuildingLevelInfo bi) => bi.ConsumptionBonusPercent);
		}

		/// <summary>
		/// Sums one nullable value over all buildings above level 0 that have level info; null
		/// values count as 0. The int and double overloads differ only in number type, and the
		/// compiler picks one by the lambda's return type.
		/// </summary>
		static double SumAccelerationBuildings(UserReadGuard user, Func<BuildingLevelInfo, double?> func)
		{
			double sum = 0;
			foreach (var building in user.Sector.Buildings)
			{
				var buildingTypeInfo = building.Type.BuildingInfo;
				var level = building.Level;
				if (buildingTypeInfo == null || level == 0)
					continue;
				var levelInfo = building.Type.BuildingInfo.GetLevelInfo(level);
				if (levelInfo == null)
					continue;
				sum += func(levelInfo) ?? 0;
			}
			return sum;
		}

		static int SumAccelerationBuildings(UserReadGuard user, Func<BuildingLevelInfo, int?> func)
		{
			var sum = 0;
			foreach (var building in user.Sector.Buildings)
			{
				var buildingTypeInfo = building.Type.BuildingInfo;
				var level = building.Level;
				if (buildingTypeInfo == null || level == 0)
					continue;
				var levelInfo = building.Type.BuildingInfo.GetLevelInfo(level);
				if (levelInfo == null)
					continue;
				sum += func(levelInfo) ?? 0;
			}
			return sum;
		}

		/// <summary>
		/// Same summing rule over technologies, which also skips types with no level infos before
		/// asking for the level info.
		/// </summary>
		static int SumAccelerationTechnologies(UserReadGuard user, Func<TechnologyLevelInfo, int?> func)
		{
			var sum = 0;
			foreach (var technology in user.Technologies.Get())
			{
				var typeInfo = technology.Type.TechnologyInfo;
				var level = technology.Level;
				if (typeInfo == null || level == 0 || typeInfo.LevelInfos.Length == 0)
					continue;
				var levelInfo = technology.Type.TechnologyInfo.GetLevelInfo(level);
				if (levelInfo == null)
					continue;
				sum += func(levelInfo) ?? 0;
			}
			return sum;
		}

		static double SumAccelerationTechnologies(UserReadGuard user, Func<TechnologyLevelInfo, double?> func)
		{
			double sum = 0;
			foreach (var technology in user.Technologies.Get())
			{
				var typeInfo = technology.Type.TechnologyInfo;
				var level = technology.Level;
				if (typeInfo == null || level == 0 || typeInfo.LevelInfos.Length == 0)
					continue;
				var levelInfo = technology.Type.TechnologyInfo.GetLevelInfo(level);
				if (levelInfo == null)
					continue;
				sum += func(levelInfo) ?? 0;
			}
			return sum;
		}

		/// <summary>
		/// Adds up each researched technology's credits consumption bonus per troop key, creating a
		/// key on its first bonus.
		/// </summary>
		public Dictionary<int, double> GetTroopsConsumptionBonuses(UserReadGuard user)
		{
			var result = new Dictionary<int, double>();
			foreach (var technology in user.Technologies.Get())
			{
				var typeInfo = technology.Type.TechnologyInfo;
				var level = technology.Level;
				if (typeInfo == null || level == 0 || typeInfo.LevelInfos.Length == 0)
					continue;
				var levelInfo = technology.Type.TechnologyInfo.GetLevelInfo(level);
				if (levelInfo?.TroopsCreditsConsumptionBonus == null)
					continue;
				foreach (var keyValuePair in levelInfo.TroopsCreditsConsumptionBonus)
				{
					if (result.ContainsKey(keyValuePair.Key))
						result[keyValuePair.Key] = result[keyValuePair.Key] + keyValuePair.Value;
					else
						result.Add(keyValuePair.Key, keyValuePair.Value);
				}
			}


			return result;
		}

		/// <summary>
		/// Returns early when the speed has not changed; otherwise it rescales each in-progress
		/// building by the ratio of the new to the old speed factor.
		/// </summary>
		void UpdateBuildings(UserEditGuard user, double buildingAcc, DateTime fromTime)
		{
			if (Math.Abs(buildingAcc - BuildingAcceleration) <= double.Epsilon)
				return;
			var coeff = (100 + buildingAcc) / (100 + BuildingAcceleration);
			foreach (var building in user.Sector.Buildings)
			{
				if (!building.InProgress)
					continue;
				CorrectFinishTime(building, coeff, fromTime);
			}
		}

		/// <summary>
		/// Shrinks or stretches only the time remaining after time: new finish = time + (finish -
		/// time) / coeff. Example: old acceleration 0 and new 25 give coeff 1.25, so 100 seconds
		/// left become 80 seconds. Objects without a finish time are left untouched, and the result
		/// is normalized like any other finish time.
		/// </summary>
		static void CorrectFinishTime(INConstructible constructible, double coeff, DateTime time)
		{
			if (constructible.ConstructionInfo.ConstructionFinishTime == null)
				return;
			var finishTime = constructible.ConstructionInfo.ConstructionFinishTime.Value;
			var newFinishTime = time.AddTicks((long)((finishTime.Ticks - time.Ticks) * (1 / coeff)));
			constructible.ConstructionInfo.ConstructionFinishTime = Normalizer.NormalizeTime(newFinishTime);
		}

		/// <summary>
		/// Same rescale as for buildings, applied to technologies that are being researched.
		/// </summary>
		void UpdateTechnologies(UserEditGuard user, double researchAcc, DateTime fromTime)
		{
			if (Math.Abs(researchAcc - ResearchAcceleration) <= double.Epsilon)
				return;
			var coeff = (100 + researchAcc)/(100 + ResearchAcceleration);
			foreach (var technology in user.Technologies.Get())
			{
				if (!technology.InProgress)
					continue;
				CorrectFinishTime(technology, coeff, fromTime);
			}
		}

		/// <summary>
		/// Old rates come from the user's ConstructionData; an id missing there counts as 0. Every
		/// id in the new map is processed without an unchanged check, and a coefficient of 1 leaves
		/// an order's finish time as it was.
		/// </summary>
		void UpdateTroopsOrders(UserEditGuard user, Dictionary<int, double> troopsAcc, DateTime fromTime)
		{
			var oldTroopsAcc = user.ConstructionData.TroopsAcceleration;
			var ordersInProgress = user.Troops.Factory.GetOrdersInProgress();
			foreach (var kvp in troopsAcc)
			{
				double oldValue = 0;
				if (oldTroopsAcc != null)
					oldTroopsAcc.TryGetValue(kvp.Key, out oldValue);
				var coeff = (100 + kvp.Value) / (100 + oldValue);
				var troopsOrders = GetOrdersByTypeId(ordersInProgress, kvp.Key);
				foreach (var order in troopsOrders)
					CorrectFinishTime(order, coeff, fromTime);
			}
		}

		/// <summary>
		/// Does nothing when the inventory feature is off, the user has no inventory data, or no
		/// powder map has been stored yet. Only items being destroyed that have a start time and a
		/// required tier are rescaled; missing tiers read as 0 in both maps.
		/// </summary>
		void UpdateInventoryPowder(UserReadGuard user, Dictionary<int, double> inventoryPowderAcc, DateTime fromTime)
		{
			if (!AppModel.Settings.Features.Inventory.Enabled) return;
			if (!user.Inventory.HasData) return;
			var oldPowderAcc = InventoryPowderAcceleration;
			if (oldPowderAcc == null) return;
			foreach (var sceneObject in user.Inventory.Items)
			{
				if (sceneObject.ConstructionInfo.ConstructionStartTime == null)
					continue;
				if (!sceneObject.ConstructionInfo.IsDestruction)
					continue;
				var type = sceneObject.Type;
				var requiredTier = type.InventoryItemInfo.RequiredTier;
				if (requiredTier == null)
					continue;
				double powderAcc;
				oldPowderAcc.TryGetValue(requiredTier.Value, out powderAcc);
				double newPowderAcc;
				inventoryPowderAcc.TryGetValue(requiredTier.Value, out newPowderAcc);
				var coeff = (100 + newPowderAcc) / (100 + powderAcc);
				CorrectFinishTime(sceneObject, coeff, fromTime);
			}
		}

		/// <summary>
		/// Returns null once the object is at or past its last level, because no next level info
		/// exists; otherwise returns the start time plus the construction ticks, normalized.
		/// </summary>
		public DateTime? GetConstructionFinishTime(INConstructible c, DateTime startTime, int buildingsCount = 0)
		{
			var saleableInfo = c.Type.SaleableInfo;
			var level = c.ConstructionInfo.Level;
			if (level >= saleableInfo.LevelInfos.Length)
				return null;
			var time = startTime.AddTicks(GetConstructionTicks(c, buildingsCount));
			return Normalizer.NormalizeTime(time);
		}

		/// <summary>
		/// ConstructionInfo is created when absent, and the start time must be set before the
		/// finish time because GetConstructionFinishedTime reads the start back from
		/// ConstructionInfo. With instantly set, the finish equals the start.
		/// </summary>
		public void SetConstructionPeriod(INConstructible c, DateTime startTime, bool instantly, int buildingsCount = 0)
		{
			if (c.ConstructionInfo == null)
				c.ConstructionInfo = new ConstructionObjInfo();
			c.ConstructionInfo.ConstructionStartTime = startTime;
			c.ConstructionInfo.ConstructionFinishTime = !instantly 
				? GetConstructionFinishedTime(c, buildingsCount) 
				: startTime;
		}

		public long GetConstructionTicks(INConstructible c, int buildingsCount = 0, bool ignoreFastTime = false)
		{
			var type = c.Type;
			var level = c.ConstructionInfo.Level;
			return GetConstructionTicks(type, level, buildingsCount, ignoreFastTime);
		}

		/// <summary>
		/// Durations come from the level being built towards, level + 1. A nonzero fast time
		/// replaces them unless ignoreFastTime is set. For two particular type ids the seconds are
		/// multiplied by a static coefficient, cast to long, when more than one such building
		/// exists. When research acceleration is disabled, a technology at level 0 gets raw ticks
		/// (10,000,000 per second) with no acceleration applied.
		/// </summary>
		public long GetConstructionTicks(SceneObjectType type, int level, int buildingsCount = 0, bool ignoreFastTime = false)
		{
			var saleableInfo = type.SaleableInfo;
			if (level >= saleableInfo.LevelInfos.Length)
				return 0;
			var levelInfo = saleableInfo.GetLevelInfo(level + 1);
			var constructionSeconds = levelInfo.ConstructionSeconds;
			if (!ignoreFastTime)
			{
				var fastTime = GetFastTime(type);
				if (fastTime > 0L)
					constructionSeconds = fastTime;
			}
			if (type.Id == 109 || type.Id == 108)
			{
				if (buildingsCount > 1)
					constructionSeconds *= (long)StaticData.Current.BankAndWarehousePriceAndTimeCoef;
			}
			if (AppModel.Settings.Features.Technology.TechnologyResearchAccelerationDisabled &&
				type.IsTechnology &&
				(level == 0))
				return constructionSeconds*10000000L;
			return GetConstructionTicks2(type, constructionSeconds);
		}

		/// <summary>
		/// Returns 6 seconds for specific troop type ids while the matching flag is set, and 0
		/// otherwise; 0 tells the caller to keep the level's own duration.
		/// </summary>
		public long GetFastTime(SceneObjectType type)
		{
			var constructionSeconds = 0;
			if (BuildReconFaster && (type.Id == 13 || type.Id == 29))
				constructionSeconds = 6;
			else if ((BuildTrooperFaster && (type.Id == 1 || type.Id == 17)) ||
				(BuildDogFaster && (type.Id == 2 || type.Id == 18)))
				constructionSeconds = 6;
			return constructionSeconds;
		}

		/// <summary>
		/// Applies this object's current acceleration for the type, in construction mode, to the
		/// given seconds.
		/// </summary>
		public long GetConstructionTicks2(SceneObjectType type, long constructionSeconds)
		{
			var acceleration = GetAcceleration(type, false);
			return GetConstructionTicks3(TimeSpan.FromSeconds(constructionSeconds), acceleration);
		}

		/// <summary>
		/// Two models selected by static data. In the divide model, 100 seconds with acceleration
		/// 25 become 100 / 1.25 = 80 seconds. In the reduce model, they become 100 * 0.75 = 75
		/// seconds, and an acceleration of 100 or more gives zero or negative ticks.
		/// </summary>
		public static long GetConstructionTicks3(TimeSpan time, double acceleration)
		{
			if (!StaticData.Current.BonusReducesTime)
			{
				var speedFactor = ((acceleration/100) + 1);
				return (long) (time.Ticks/speedFactor);
			}

			var remainingFactor = ((100 - acceleration)/100);
			return (long)(time.Ticks * remainingFactor);
		}

		/// <summary>
		/// Mirrors SetConstructionPeriod: the start is stored first because the finish time is
		/// computed from it.
		/// </summary>
		public void SetDestructionPeriod(INConstructible c, DateTime startTime, long? fixedSeconds = null, int buildingsCount = 0)
		{
			if (c.ConstructionInfo == null)
				c.ConstructionInfo = new ConstructionObjInfo();
			c.ConstructionInfo.ConstructionStartTime = startTime;
			c.ConstructionInfo.ConstructionFinishTime = GetDestructionFinishedTime(c, fixedSeconds, buildingsCount);
		}

		/// <summary>
		/// fixedSeconds, when given, replaces the level's destruction seconds. Acceleration is read
		/// in destruction mode, which only changes the result for inventory items with a required
		/// tier.
		/// </summary>
		public long GetDestructionTicks(INConstructible c, long? fixedSeconds, int buildingsCount = 0, bool ignoreFastBuilding = false)
		{
			var saleableInfo = c.Type.SaleableInfo;
			var level = c.ConstructionInfo.Level;
			var destructionSeconds = fixedSeconds ?? saleableInfo.GetLevelInfo(level + 1).DestructionSeconds;
			var acceleration = GetAcceleration(c.Type, true);
			return GetConstructionTicks3(TimeSpan.FromSeconds(destructionSeconds), acceleration);
		}

		/// <summary>
		/// Returns null when there is no construction info or no start time; otherwise it returns
		/// start plus destruction ticks, normalized.
		/// </summary>
		DateTime? GetDestructionFinishedTime(INConstructible c, long? fixedSeconds, int buildingsCount = 0)
		{
			if (c.ConstructionInfo == null || c.ConstructionInfo.ConstructionStartTime == null)
				return null;
			return Normalizer.NormalizeTime(c.ConstructionInfo.ConstructionStartTime.Value.AddTicks(GetDestructionTicks(c, fixedSeconds, buildingsCount)));
		}

		/// <summary>
		/// Returns null when there is no start time or the object is already at its last level.
		/// </summary>
		DateTime? GetConstructionFinishedTime(INConstructible c, int buildingsCount = 0)
		{
			if (c.ConstructionInfo == null || c.ConstructionInfo.ConstructionStartTime == null)
				return null;
			var finishTime = GetConstructionFinishTime(c, c.ConstructionInfo.ConstructionStartTime.Value, buildingsCount);
			if (finishTime == null)
				return null;
			return finishTime.Value;
		}

		/// <summary>
		/// A null argument leaves the current boosts untouched; otherwise the existing list
		/// instance is kept, cleared and refilled with the same boost objects.
		/// </summary>
		public void UpdateResourceMiningBoosts(List<ResourceMiningBoost> miningBoosts)
		{
			if (miningBoosts == null)
				return;
			if (ResourceMiningBoosts == null)
				ResourceMiningBoosts = new List<ResourceMiningBoost>();
			ResourceMiningBoosts.Clear();
			foreach (var miningBoost in miningBoosts)
				ResourceMiningBoosts.Add(miningBoost);
		}

		/// <summary>
		/// Same replace-in-place rule as for mining boosts.
		/// </summary>
		public void UpdateResourceConsumptionBoosts(List<ResourceConsumptionBonusBoost> consumptionBonusBoosts)
		{
			if (consumptionBonusBoosts == null)
				return;
			if (ResourceConsumptionBonusBoosts == null)
				ResourceConsumptionBonusBoosts = new List<ResourceConsumptionBonusBoost>();
			ResourceConsumptionBonusBoosts.Clear();
			foreach (var consumptionBonusBoost in consumptionBonusBoosts)
				ResourceConsumptionBonusBoosts.Add(consumptionBonusBoost);
		}

		/// <summary>
		/// Throws when a boost of the same type already exists, because only one per type is
		/// allowed. The type's Period is in hours. The shared auto-renewal flag is overwritten for
		/// all mining boosts.
		/// </summary>
		public ResourceMiningBoost AddMiningBoost(DateTime time, ResourceMiningBoostType type, bool autoRenewal)
		{
			if (GetMiningBoost(type.BoostTypeId) != null)
				throw new ClientLogicException(ErrorCode.Boost_ResourceMiningBoostAlreadyActive, "Boost is already added");
			var newBoost = new ResourceMiningBoost
			{
				TypeId = type.BoostTypeId,
				BoostPercentage = type.Percentage,
				Until = time + TimeSpan.FromHours(type.Period)
			};
			ResourceMiningBoostAutoRenewal = autoRenewal;
			ResourceMiningBoosts.Add(newBoost);
			return newBoost;
		}

		/// <summary>
		/// Returns the first boost of that type, or null; this assumes ResourceMiningBoosts is not
		/// null.
		/// </summary>
		public ResourceMiningBoost GetMiningBoost(BoostTypeId id)
		{
			return ResourceMiningBoosts.FirstOrDefault(boost => boost.TypeId == id);
		}

		/// <summary>
		/// Converts each percentage to a fraction added to its resource, for example 25 becomes
		/// 0.25 Titanite. A boost of any other type in the list throws. The static
		/// free-technologies bonus is added on top when that flag is set and the bonus exists.
		/// </summary>
		public Resources GetResourceMiningBoost()
		{
			var result = new Resources();
			foreach (var boost in ResourceMiningBoosts)
			{
				var boostValue = boost.BoostPercentage / 100d;
				switch (boost.TypeId)
				{
					case BoostTypeId.ResourcesTitanite:
						result.Titanite += boostValue;
						break;
					case BoostTypeId.ResourcesUranium:
						result.Uranium += boostValue;
						break;
					case BoostTypeId.ResourcesMoney:
						result.Money += boostValue;
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			var bonus = StaticData.Current.FreeTechnologiesReseachedMiningBonusPercent;
			if (FreeTechnologiesResearched && bonus != null)
				result.Add(bonus);
			return result;
		}

		/// <summary>
		/// Only mining boost types can be validated; any other type returns false. An existing
		/// boost's remaining time counts only when its percentage matches, because a different
		/// percentage restarts the boost instead of extending it.
		/// </summary>
		public bool ValidateBoostActivation(DateTime time, BoostTypeId boostTypeId, int percentage, TimeSpan period)
		{
			switch (boostTypeId)
			{
				case BoostTypeId.ResourcesTitanite:
				case BoostTypeId.ResourcesUranium:
				case BoostTypeId.ResourcesMoney:
					var boost = GetMiningBoost(boostTypeId);
					var until = boost != null && boost.BoostPercentage == percentage
						? (DateTime?)boost.Until
						: null;
					return ValidateBoostTime(time, until, period);
				default:
					return false;
			}
		}

		/// <summary>
		/// Same rule for a consumption boost that the caller has already looked up; null or a
		/// different percentage means a fresh period.
		/// </summary>
		public bool ValidateConsumptionBoostActivation(DateTime time, ResourceConsumptionBonusBoost boost, int percentage, TimeSpan period)
		{
			var until = boost != null && boost.BoostPercentage == percentage
				? (DateTime?)boost.Until
				: null;
			return ValidateBoostTime(time, until, period);
		}

		/// <summary>
		/// Checks the total duration against the static hour cap. Example with a cap of 48: an
		/// existing boost ending 30 hours from time plus a 24-hour period gives 54 hours, so the
		/// method returns false; with no boost it gives 24 hours, so it returns true.
		/// </summary>
		static bool ValidateBoostTime(DateTime time, DateTime? until, TimeSpan period)
		{
			var maxHours = StaticData.Current.BoostLimitHours;
			var boostHours = (until != null ? until.Value + period - time : period).TotalHours;
			return boostHours <= maxHours;
		}

		/// <summary>
		/// Three cases for each type: no boost creates one ending at time + period; the same
		/// percentage extends Until by period; a different percentage replaces the percentage and
		/// restarts from time. The matching auto-renewal flag is then cleared, and the resulting
		/// end time is returned. Money is the only accepted consumption type, and any type outside
		/// the listed ones throws.
		/// </summary>
		public DateTime AddOrProlongBoost(DateTime time, BoostTypeId boostTypeId, int percentage, TimeSpan period)
		{
			switch (boostTypeId)
			{
				case BoostTypeId.ResourcesConsumptionMoney:
					var consumptionBonusBoostMoney = GetActiveConsumptionBonusBoost(BoostTypeId.ResourcesConsumptionMoney);
					if (consumptionBonusBoostMoney == null)
					{
						consumptionBonusBoostMoney = new ResourceConsumptionBonusBoost
						{
							TypeId = boostTypeId,
							BoostPercentage = percentage,
							Until = time + period
						};
						ResourceConsumptionBonusBoosts.Add(consumptionBonusBoostMoney);
					}
					else if (consumptionBonusBoostMoney.BoostPercentage == percentage)
						consumptionBonusBoostMoney.Until += period;
					else
					{
						consumptionBonusBoostMoney.BoostPercentage = percentage;
						consumptionBonusBoostMoney.Until = time + period;
					}
					ResourceConsumptionBonusBoostAutoRenewal = false;
					return consumptionBonusBoostMoney.Until;
				case BoostTypeId.ResourcesTitanite:
				case BoostTypeId.ResourcesUranium:
				case BoostTypeId.ResourcesMoney:
					var boost = GetMiningBoost(boostTypeId);
					if (boost == null)
					{
						boost = new ResourceMiningBoost
						{
							TypeId = boostTypeId,
							BoostPercentage = percentage,
							Until = time + period
						};
						ResourceMiningBoosts.Add(boost);
					}
					else if (boost.BoostPercentage == percentage)
						boost.Until += period;
					else
					{
						boost.BoostPercentage = percentage;
						boost.Until = time + period;
					}
					switch (boostTypeId)
					{
						case BoostTypeId.ResourcesMoney:
							ResourceMiningBoostAutoRenewalMoney = false;
							break;
						case BoostTypeId.ResourcesUranium:
							ResourceMiningBoostAutoRenewalUranium = false;
							break;
						case BoostTypeId.ResourcesTitanite:
							ResourceMiningBoostAutoRenewalTitanite = false;
							break;
					}
					return boost.Until;
				default:
					throw new ClientLogicException("Invalid boost type!");
			}
		}

		/// <summary>
		/// Throws when a consumption boost of the same type exists; otherwise it adds one lasting
		/// the type's Period in hours and overwrites the consumption auto-renewal flag.
		/// </summary>
		public ResourceConsumptionBonusBoost AddConsumptionBonusBoost(DateTime time, ResourceConsumptionBonusBoostType type, bool autoRenewal)
		{
			if (GetActiveConsumptionBonusBoost(type.BoostTypeId) != null)
				throw new ClientLogicException(ErrorCode.Boost_ResourceConsumptionBonusBoostAlreadyActive, "Boost is already added");
			var newBoost = new ResourceConsumptionBonusBoost
			{
				TypeId = type.BoostTypeId,
				BoostPercentage = type.Percentage,
				Until = time + TimeSpan.FromHours(type.Period)
			};
			ResourceConsumptionBonusBoostAutoRenewal = autoRenewal;
			ResourceConsumptionBonusBoosts.Add(newBoost);
			return newBoost;
		}

		/// <summary>
		/// Returns null for a null or empty list; otherwise it returns the first boost of that
		/// type.
		/// </summary>
		public ResourceConsumptionBonusBoost GetActiveConsumptionBonusBoost(BoostTypeId id)
		{
			if (ResourceConsumptionBonusBoosts == null || ResourceConsumptionBonusBoosts.Count == 0)
				return null;
			return ResourceConsumptionBonusBoosts.FirstOrDefault(boost => boost.TypeId == id);
		}

		public void RemoveResourceConsumptionBoosts()
		{
			ResourceConsumptionBonusBoosts.Clear();
		}

		/// <summary>
		/// Returns the first consumption boost in the list regardless of type, or null when none
		/// exist.
		/// </summary>
		public ResourceConsumptionBonusBoost GetActiveConsumptionBonusBoost()
		{
			return ResourceConsumptionBonusBoosts != null && ResourceConsumptionBonusBoosts.Count > 0
				? ResourceConsumptionBonusBoosts.FirstOrDefault()
				: null;
		}

		/// <summary>
		/// Sums each researched technology's hourly production bonus; technologies below level 1 or
		/// without level infos are skipped. A clone of the level's value is what gets added.
		/// </summary>
		Resources GetBonusResources(UserReadGuard user)
		{
			var result = new Resources();
			foreach (var technologyObject in user.Technologies.Get())
			{
				var currentLevel = technologyObject.Level;
				var type = StaticData.GetObjectType(technologyObject.TypeId);
				if (currentLevel < 1 || type.TechnologyInfo.LevelInfos.Length == 0)
					continue;
				var levelInfo = type.TechnologyInfo.GetLevelInfo(currentLevel);
				var mod = levelInfo.ResourceProductionBonusPerHour;
				if (mod == null)
					continue;
				var resourceMod = mod.Clone();
				result.Add(resourceMod);
			}
			return result;
		}

		/// <summary>
		/// Coefficient is 1 plus the technology sum; for example, a sum of 0.2 gives 1.2.
		/// </summary>
		static double GetDailyQuestsBonusCoef(UserReadGuard user)
		{
			return 1 + SumAccelerationTechnologies(user, l => l.DailyQuestsResourceBonuses);
		}

		static double GetDailyQuestsGemDropRate(UserReadGuard user)
		{
			return SumAccelerationTechnologies(user, l => l.DailyQuestsGemDropRate);
		}

		static TroopsOrder[] GetOrdersByTypeId(TroopsOrder[] orders, int typeId)
		{
			return orders.Where(to => to.TypeId == typeId).ToArray();
		}

		/// <summary>
		/// Keys here are troop group ids, not troop type ids. Every troop group starts at 0, then
		/// bonuses are summed from buildings that are not in progress. Each total is capped at 100,
		/// so 60 plus 70 gives 100. The capping loop runs over a copied list of keys rather than
		/// over the dictionary being written.
		/// </summary>
		public Dictionary<int, double> GetTroopsMoveToBunkerPercentage(UserReadGuard gameData)
		{
			var result = new Dictionary<int, double>();
			foreach (var type in StaticData.Current.SceneObjectTypes)
				if (type.TroopsInfo != null)
					result[(int)type.TroopsInfo.GroupId] = 0;
			foreach (var building in gameData.Sector.Buildings)
			{
				var buildingTypeInfo = building.Type.BuildingInfo;
				if (buildingTypeInfo == null || building.BuildingInProgress(false))
					continue;
				var levelInfo = building.Type.BuildingInfo.GetLevelInfo(building.Level);
				if (levelInfo?.TroopsMovedToBunkerAfterFinished == null)
					continue;
				foreach (var keyValuePair in levelInfo.TroopsMovedToBunkerAfterFinished)
				{
					var groupId = keyValuePair.Key;
					var bonus = keyValuePair.Value;
					if (result.ContainsKey(keyValuePair.Key))
						result[groupId] = result[groupId] + bonus;
					else
						result[groupId] = bonus;
				}
			}
			var troopsWithBonus = new List<int>();
			foreach (var troopId in result.Keys)
			{
				troopsWithBonus.Add(troopId);
			}
			foreach (var troopId in troopsWithBonus)
			{
				var bonus = result[troopId];
				result[troopId] = Math.Min(100, bonus);
			}
			return result;
		}

		/// <summary>
		/// Returns 0 when no map is stored or the group is missing from it.
		/// </summary>
		public double GetTroopsMoveToBunkerPercentage(int groupId)
		{
			if (TroopsMoveToBunkerPercentage == null)
				return 0;
			double result;
			if (TroopsMoveToBunkerPercentage.TryGetValue(groupId, out result))
				return result;
			return 0;
		}
	}

	
}
