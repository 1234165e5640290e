/*
 * Turns a user's troop data into per-type counts for the mobile view models. GetFilteredTroops
 * picks a source by category: the user's own troop totals, unit lists from the user's Units, or
 * units inside an occupied tower or the alliance city. All of these sum counts keyed by troop id
 * through MergeDictionaries. ConvertTroopsList then re-keys those counts by SceneObjectType for
 * display, and the mutation helpers narrow that result and cap amounts by antigen.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Collections;
using UnityEngine;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Core.Model.Gameplay.Units;

namespace Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers
{
	public static class TroopsFilterHelper
	{
		public struct Filter
		{
			public TroopsFilterCategories CategoryFilter;
			public TroopsKindId KindIdfilter;
		}

		/// <summary>
		/// Only OwnerId, UnitId and TargetId are read here. A default instance leaves them null, so
		/// categories that need TargetId return an empty dictionary.
		/// </summary>
		public struct FilterSettings
		{
			public long? OwnerId;

			public long? UnitId;

			public long? TargetId;

			public int? TowerUnitSlotId;

			public MapObjectTypeId MapObjTypeId;

			public int? ExternalSlotId;

			public MapPos TargetPosition;
		}

		//Структура фильтра возвращает троопы по запросу.
		//Тип возвращаемого значения: Словарь вида <id войска, количество> 
		public static Dictionary<int, long> GetFilteredTroops(UserReadGuard user, TroopsFilterCategories filter,
			FilterSettings settings = new FilterSettings())
		{
			// Unlisted categories fall to the default branch and return null, while the
			// helper-based branches return an empty dictionary when nothing matches; callers must
			// handle both.
			switch (filter)
			{
				case TroopsFilterCategories.AllFriendly:
					return GetAllFriendlyTroops(user);
				case TroopsFilterCategories.ThisUserAll:
					return user.Troops.Get().CountByType;
				case TroopsFilterCategories.AllyUnitsAll:
					return GetTroops(user, UnitFilterOwnerId.Ally, TroopsOrderId.All, null);

				case TroopsFilterCategories.AllyUnit:
					return GetTroops(user, UnitFilterOwnerId.Ally, TroopsOrderId.All, settings.OwnerId);

				case TroopsFilterCategories.ThisUserInBunker:
					return GetTroops(user, UnitFilterOwnerId.ThisUser, TroopsOrderId.Bunker, null);

				case TroopsFilterCategories.ThisUserInOtherSector:
					// user.Id is passed as the owner filter, so only this user's units that are in
					// another sector and aimed at settings.TargetId are counted.
					return GetTroops(user, UnitFilterOwnerId.ThisUser, TroopsOrderId.All, user.Id, settings.TargetId, UnitFilterStateId.InOtherSector);

				// With an Any owner, the owner, target and unit filters come only from settings;
				// each null one is skipped, so a default settings value counts every moving troop
				// unit.
				case TroopsFilterCategories.Moving:
					return GetTroops(user, UnitFilterOwnerId.Any, TroopsOrderId.All, settings.OwnerId, settings.TargetId, UnitFilterStateId.Moving,
						settings.UnitId);

				case TroopsFilterCategories.AllUnitsInEmitter:
					return GetTroopsInLocation(user, settings.TargetId);

				case TroopsFilterCategories.AllyUnitInEmitter:
					return GetTroopsInLocation(user, settings.TargetId, settings.OwnerId);

				case TroopsFilterCategories.AllUnitsInAllianceCity:
					return GetTroopsInAllianceCity(user, settings.TargetId);

				case TroopsFilterCategories.AllyUnitInAllianceCity:
					return GetTroopsInAllianceCity(user, settings.TargetId, settings.OwnerId);

				default:
					return null;
			}
		}

		public static Dictionary<SceneObjectType, TroopsCount> ConvertTroopsList(
			Dictionary<int, long> troops, Dictionary<int, long> looses, bool usedInBattleReport)
		{
			// Either dictionary may be null; only when both are null is there nothing to convert.
			if (troops == null && looses == null) return null;

			// Keys come from troops when present, so a loss entry whose id is missing from troops
			// is not shown.
			var troopsToEnumerate = troops ?? looses;
			var countByType = new Dictionary<SceneObjectType, TroopsCount>();

			foreach (var kVp in troopsToEnumerate)
			{
				var tc = new TroopsCount();

				long looseAmount = 0;

				if (looses != null)
					looses.TryGetValue(kVp.Key, out looseAmount);

				// Outside battle reports LooseCount is left at its default even when losses exist.
				if (usedInBattleReport)
					tc.LooseCount = looseAmount;

				long total;
				// When troops is null, for example in a losses-only report, TotalCount stays
				// unset.
				if (troops != null && troops.TryGetValue(kVp.Key, out total))
				{
					tc.TotalCount = total;
				}

				countByType.Add(StaticData.GetObjectType(kVp.Key), tc);
			}

			// An empty input yields null rather than an empty dictionary.
			return (countByType.Count > 0) ? countByType : null;
		}

		public static Dictionary<SceneObjectType, TroopsCount> GetAvailableForMutationTroops(
			Dictionary<int, long> troops, double maxAntigen)
		{
			var returnedTroops = ConvertTroopsList(troops, null, false);
			var availableTroops = new Dictionary<SceneObjectType, TroopsCount>();

			if (returnedTroops == null) return availableTroops;

			// Keeps a troop only when its level-1 Antigen is negative and TotalCount has a value,
			// which matches the negative-antigen rule in GetAvailableForMutationTroopsAmount.
			System.Func<KeyValuePair<SceneObjectType, TroopsCount>, bool> omg = troop =>
				{ return !((troop.Key.TroopsInfo.GetLevelInfo(1).Antigen >= 0) || !troop.Value.TotalCount.HasValue); };

			foreach (var troop in returnedTroops.Where(omg))
			{
				availableTroops.Add(troop.Key, troop.Value);
			}

			return availableTroops;
		}

		public static long? GetAvailableForMutationTroopsAmount(double troopAntigen, double maxAntigen, long troopsAmount)
		{
			if (troopAntigen >= 0)
				return null;

			// The cast truncates toward zero before Abs. Example: maxAntigen 100 and troopAntigen
			// -30 give -3.33, then -3, then 3, so 5 troops are capped to 3 and 2 troops stay 2.
			var maxAmount = Mathf.Abs((int) ((float) maxAntigen / (float) troopAntigen));

			return (troopsAmount <= maxAmount) ? troopsAmount : maxAmount;
		}

		////////////////////////
		// support functions  //
		//////////////////////

		private static Dictionary<int, long> GetAllFriendlyTroops(UserReadGuard context)
		{
			var troopsInOtherSectors = GetTroops(context, UnitFilterOwnerId.Ally, TroopsOrderId.All, null);
			// The fresh ally dictionary is the merge target, so the user's own CountByType is only
			// read as the donor.
			return MergeDictionaries(troopsInOtherSectors, context.Troops.Get().CountByType);
		}

		private static Dictionary<int, long> GetTroops(UserReadGuard context, UnitFilterOwnerId owner,
			TroopsOrderId orderId, long? userId
			, long? targetUserId = null, UnitFilterStateId filterStateId = UnitFilterStateId.InThisSector, long? unitId = null)
		{
			var countByType = new Dictionary<int, long>();
			// Units are first narrowed by the service by type, state, owner kind and order; the
			// loop then applies the optional id filters.
			var units = context.Units.GetUnits(UnitFilterTypeId.Troops, filterStateId, owner, orderId);

			foreach (var u in units)
			{
				//Отбросить юнитов, которые не удовлетворяют условию пользователя
				if (userId != null && (u.OwnerUserId != (long)userId || userId == null))
				{
					continue;
				}
				//Если передан таргет, отбросить юнитов, которые не принадлежат таргету
				if (targetUserId != null
				    && (u.TargetUserId != (long)targetUserId || targetUserId == null))
				{
					continue;
				}

				if (u.TroopsPayload.Troops == null || (userId != null &&
				                                       (u.OwnerUserId != (long)userId || userId == null)
				                                       || (unitId != null && (u.UnitId != (long)unitId || unitId == null))))
				{
					continue;
				}
				// Counts for the same troop id from several units add up through the summing
				// merge.
				countByType = MergeDictionaries(countByType, u.TroopsPayload.Troops.CountByType);
			}

			return countByType;
		}

		private static Dictionary<int, long> GetTroopsInAllianceCity(UserReadGuard user, long? targetUserId, long? ownerId = null)
		{
			var countByType = new Dictionary<int, long>();


			// Returns empty when targetUserId is null or the alliance has no city.
			if (targetUserId == null || user.Alliance.City == null) return countByType;


			var additionalUnits = user.Alliance.City.GetUnits();

			if (additionalUnits == null)
				return countByType;

			// A null city id falls back to 0, and the same fallback is used for the
			// target-location comparison below.
			var locationUnits = LocationsHelper.PrepareLocationUnitsForClient(user, additionalUnits, user.Alliance.City.Id ?? 0);

			// Because && binds tighter than ||, a null ownerId lets every unit through. Only an
			// owner filter also requires targeting this city and having a target-sector state.
			var units = locationUnits.Where(u => ownerId == null || u.OwnerUserId == (long)ownerId 
			                                     && ownerId != null 
			                                     && u.TargetIsLocation 
			                                     && u.TargetLocationId == (user.Alliance.City.Id ?? 0)
			                                     && u.StateInTargetSector != null);

			foreach (var unit in units)
			{
				// This repeats the state check, because units let through by a null ownerId were
				// never tested for it, and it also guards against a missing payload.
				if (unit.StateInTargetSector == null || unit.TroopsPayload == null || unit.TroopsPayload.Troops == null) continue;

				countByType = MergeDictionaries(countByType, unit.TroopsPayload.Troops.CountByType);
			}

			return countByType;
		}

		private static Dictionary<int, long> GetTroopsInLocation(UserReadGuard user, long? targetUserId, long? ownerId = null)
		{
			var countByType = new Dictionary<int, long>();


			if (targetUserId == null) return countByType;


			var locations = user.Locations.CachedLocations;
			var occupied = user.Alliance.Towers.OccupiedTowerIds;

			if (occupied == null || occupied.Count == 0) return countByType;

			// The absolute value of targetUserId is used as the tower's location id. For example,
			// -42 selects location 42, but only if it has tower data and is in the alliance's
			// occupied list.
			var myTower = locations.FirstOrDefault(l => l.GameData.TowerData != null && l.Id == System.Math.Abs((long) targetUserId) && occupied.Contains(l.Id));

			if (myTower == null) return countByType;
			var additionalUnits = LocationsHelper.PrepareLocationUnitsForClient(user, myTower);
			// The owner filter follows the same precedence as the alliance-city case, with the
			// tower id as the required target location.
			var units = additionalUnits.Where(u => ownerId == null || u.OwnerUserId == (long)ownerId
			                                       && ownerId != null
			                                       && u.TargetIsLocation
			                                       && u.TargetLocationId == myTower.Id
			                                       && u.StateInTargetSector != null);
			foreach (var unit in units)
			{
				if (unit.StateInTargetSector == null || unit.TroopsPayload == null || unit.TroopsPayload.Troops == null) continue;

				countByType = MergeDictionaries(countByType, unit.TroopsPayload.Troops.CountByType);
			}

			return countByType;
		}

		private static Dictionary<int, long> MergeDictionaries(Dictionary<int, long> returnedArray, Dictionary<int, long> donorArray)
		{
			// A summing combiner makes ids present in both dictionaries add their counts; the
			// first dictionary itself is returned, not a new one.
			returnedArray.MergeDictionaries(donorArray, (l1, l2) => l1 + l2);
			return returnedArray;
		}
	}
}
