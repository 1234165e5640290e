/*
 * Answers read-only questions about the current user's units, all drawn from the unit list in the
 * user's world data. It filters units by owner, target, movement state and troop order, sums troop
 * counts, and computes travel speed and travel time. It also checks daily limits on incoming
 * resources, whether a unit can be cancelled, army consumption limits and whether another user can
 * be attacked. Travel time takes one path: the public GetTimeSpan decides whether the trip is
 * fast, the private overload finds the speed, and the static overload turns distance into capped
 * time. Besides its own fields, the queries read AppModel.UserId, AppModel.Settings and
 * AppModel.LocationNotes.
 */
using System;
using Assets.Core.Model.Common.Events;
using System.Linq;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units.Payloads;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Gameplay.Users.Notes;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = System.Diagnostics.Debug;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Alliances;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;

namespace Assets.Core.Model.Gameplay.Units
{
	public abstract class UnitWrapperReadOnly
        {
		/// <summary>
		/// Raid locations above the user's highest won level, up to this level, get the fixed
		/// FastRaidLocationTime in GetTimeSpan.
		/// </summary>
		private const int FastRaidLocationMaxLevel = 5;
		private static readonly TimeSpan FastRaidLocationTime = TimeSpan.FromSeconds(10);
	    /// <summary>
	    /// The three data objects are taken from the user's game data in the constructor through
	    /// MustBeUpdatable, and every query below reads them.
	    /// </summary>
	    protected readonly UserWorldData WorldData;
	    protected readonly KnownUsersData KnownUsersData;
	    protected readonly ConstructionData ConstructionData;

	    /// <summary>
	    /// Supplies Raid, Alliance, Technologies, Troops and Experience, which the travel-time,
	    /// speed, limit and attack checks use.
	    /// </summary>
	    protected readonly UserWrapper User;

	    /// <summary>
	    /// These are public event fields, each created with a name string; nothing in this class
	    /// raises them.
	    /// </summary>
	    public UserEvent<Unit> OnUnitAdded = new UserEvent<Unit>("Units.OnUnitAdded");
	    public UserEvent<Unit> OnUnitRemoved = new UserEvent<Unit>("Units.OnUnitRemoved");
	    public UserEvent<Unit> OnUnitStateChanged = new UserEvent<Unit>("Units.OnUnitStateChanged");
	    public UserEvent OnMapPosChanged = new UserEvent("Units.OnMapPosChanged");

	    protected UnitWrapperReadOnly(User user, UserWrapper userWrapper)
	    {
		    WorldData = user.GameData.WorldData.MustBeUpdatable();
			KnownUsersData = user.GameData.KnownUsersData.MustBeUpdatable();
			ConstructionData = user.GameData.ConstructionData.MustBeUpdatable();
            User = userWrapper;
	    }

	    public IEnumerable<Unit> Get()
        {
			// List.AsReadOnly returns a view over the live list, so callers cannot add or remove
			// through it, but later changes to the list still show up in it.
			return WorldData.Units.AsReadOnly();
        }

	    public int RobberyCounter => WorldData.RobberyCounter;

	    public double CaravanCapacity => ConstructionData.CaravanCapacity;

	    public double CaravanSpeed => ConstructionData.CaravanSpeed;

	    public DateTime? NextAvailableRobberyDate => WorldData.NextAvailableRobberyDate;

	    /// <summary>
	    /// List.Find returns null when nothing matches. The owner is not checked, so this finds any
	    /// occupier of the target that is already in its sector.
	    /// </summary>
	    public Unit FindOccupantUnit(long targetId) {
		    return WorldData.Units.Find(unit => unit.TargetUserId == targetId &&
			             unit.TroopsPayload != null &&
			             unit.TroopsPayload.Order == TroopsOrderId.Occupation &&
			             unit.StateInTargetSector != null);
	    }

	    /// <summary>
	    /// Matches only this user's own unit, in its own sector, under a bunker order with a
	    /// user-or-location target.
	    /// </summary>
	    public Unit FindInBunkerUnit()
	    {
		    return WorldData.Units.Find(unit =>
			    unit.StateInTargetSector != null
			    && unit.TroopsPayload != null
			    && unit.TroopsPayload.Order == TroopsOrderId.Bunker
			    && unit.OwnerUserId == AppModel.UserId
			    && unit.TargetUserId == AppModel.UserId
			    && unit.TargetTypeId == MapObjectTypeId.UserOrLocation);
	    }

	    /// <summary>
	    /// Matches any payload type and gives the first match or null.
	    /// </summary>
	    public Unit FindInSectorUnit(long ownerUserId, long targetUserId)
	    {
		    return WorldData.Units.FirstOrDefault(unit =>
			    unit.StateInTargetSector != null
			    && unit.OwnerUserId == ownerUserId
				&& unit.TargetUserId == targetUserId);
	    }

	    public Unit FindInExternalSlotUnit(long ownerUserId, long targetUserId, int slotId)
	    {
		    return WorldData.Units.FirstOrDefault(unit =>
			    unit.StateInTargetSector != null
			    && unit.OwnerUserId == ownerUserId
			    && unit.TargetUserId == targetUserId
			    && unit.TargetExternalSlotId == slotId);
	    }

	    /// <summary>
	    /// The same match as FindInExternalSlotUnit, but for a unit still moving forward instead of
	    /// one already in the sector.
	    /// </summary>
	    public Unit FindMovingToExernalsSlotUnit(long ownerUserId, long targetUserId, int slotId)
	    {
		    return WorldData.Units.FirstOrDefault(unit =>
			    unit.StateMovingForward != null
			    && unit.OwnerUserId == ownerUserId
			    && unit.TargetUserId == targetUserId
			    && unit.TargetExternalSlotId == slotId);
	    }

	    /// <summary>
	    /// Any target and any payload count here. A new list is built on every call.
	    /// </summary>
	    public List<Unit> FindInSectorUnits() {
		    var units = new List<Unit>();
		    foreach (var unit in WorldData.Units) {
				if (unit.OwnerUserId == AppModel.UserId && unit.StateInTargetSector != null) {
					units.Add(unit);
				}
			}
			return units;
	    }

	    public Unit FindInLocationUnit(long locationId) {
			foreach(var unit in WorldData.Units) {
				if (unit.TargetIsLocation && unit.TargetLocationId == locationId &&
						unit.OwnerUserId == AppModel.UserId && unit.StateInTargetSector != null) {
					return unit;
				}
			}
			return null;
	    }

	    /// <summary>
	    /// Math.Abs turns TargetUserId into a positive id. Elsewhere in this class a negative
	    /// target stands for a location (see TroopsLimitIsReached). The same id can appear twice if
	    /// two units occupy one location.
	    /// </summary>
	    public List<long> FindOccupatedLocationIds()
	    {
		    var ids = new List<long>();
		    foreach (var unit in WorldData.Units)
		    {
			    if (unit.OwnerUserId == AppModel.UserId && unit.StateInTargetSector != null
			                                            && unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Occupation
			                                            && unit.TargetIsLocation)
				    ids.Add(Math.Abs(unit.TargetUserId));
		    }
		    return ids;
	    }

	    /// <summary>
	    /// The key is TargetLocationId. If two units share a location, the one later in the list
	    /// overwrites the earlier one.
	    /// </summary>
	    public Dictionary<long, Unit> FindInOccupatedLocationUnits()
	    {
		    var dict = new Dictionary<long, Unit>();
		    foreach (var unit in WorldData.Units)
		    {
			    if (unit.OwnerUserId == AppModel.UserId && unit.StateInTargetSector != null
			                                            && unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Occupation
			                                            && unit.TargetIsLocation)
				   dict[unit.TargetLocationId] = unit;
		    }
		    return dict;
	    }

	    public Unit GetUnit(long id) {
		    return WorldData.Units.FirstOrDefault((u) => u.UnitId == id);
	    }
		
	    public Unit GetUnit(long id, long targetUserId) {
		    return WorldData.Units.FirstOrDefault((u) => u.UnitId == id && u.TargetUserId == targetUserId);
	    }

	    /// <summary>
	    /// Each check below drops a unit only when its flag bit is missing from the mask, so the
	    /// default Any masks keep everything the unconditional first rule lets through. Units with
	    /// neither a trading nor a troops payload pass the type checks.
	    /// </summary>
	    public List<Unit> GetUnits(UnitFilterTypeId unitType = UnitFilterTypeId.Any,
		    UnitFilterStateId unitState = UnitFilterStateId.Any,
		    UnitFilterOwnerId unitOwner = UnitFilterOwnerId.Any,
		    TroopsOrderId troopsOrder = TroopsOrderId.All)
	    {
		    var units = new List<Unit>();
		    foreach (var unit in WorldData.Units) {
                // Other users' intelligence units are always left out, whatever the filters are.
                if (unit.OwnerUserId != AppModel.UserId && unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Intelligence)
                    continue;
			    // For example, unitType = Troops has no Trading bit, so caravans are dropped here.
			    if ((unitType & UnitFilterTypeId.Trading) != UnitFilterTypeId.Trading && unit.TradingPayload != null)
				    continue;
			    if ((unitType & UnitFilterTypeId.Troops) != UnitFilterTypeId.Troops && unit.TroopsPayload != null)
				    continue;
			    // Without Incoming, this user's units that are heading home, or waiting to leave
			    // for home, are dropped.
			    if ((unitState & UnitFilterStateId.Incoming) != UnitFilterStateId.Incoming && unit.OwnerUserId == AppModel.UserId &&
                    (unit.StateMovingBack != null || unit.StatePendingDepartureBack != null))
                    continue;
			    // Without Incoming, other users' troops moving toward this user are also dropped,
			    // except bunker orders.
			    if ((unitState & UnitFilterStateId.Incoming) != UnitFilterStateId.Incoming && unit.TargetUserId == AppModel.UserId &&
				     unit.StateMovingForward != null && unit.TroopsPayload != null && unit.TroopsPayload.Order != TroopsOrderId.Bunker)
				    continue;
			    // A unit waiting for arrival is dropped even when Outgoing is requested. For
			    // example, with unitState = Outgoing, this user's unit that has both
			    // StateMovingForward and StatePendingArrival set is excluded.
			    if (((unitState & UnitFilterStateId.Outgoing) != UnitFilterStateId.Outgoing || unit.StatePendingArrival != null) &&
                    unit.OwnerUserId == AppModel.UserId && unit.StateMovingForward != null)
					continue;
			    // Units that target this user and are moving back count as outgoing, unless they
			    // are bunker troops.
			    if (((unitState & UnitFilterStateId.Outgoing) != UnitFilterStateId.Outgoing || unit.StatePendingArrival != null) && unit.TargetUserId == AppModel.UserId &&
				    unit.StateMovingBack != null && unit.TroopsPayload != null && unit.TroopsPayload.Order != TroopsOrderId.Bunker)
				    continue;
				// Units that carry this user's support troops fall under the same outgoing rule.
				if (((unitState & UnitFilterStateId.Outgoing) != UnitFilterStateId.Outgoing || unit.StatePendingArrival != null) && unit.TroopsPayload != null && unit.TroopsPayload.IsSupportedBy(AppModel.UserId))
					continue;
			    // Without InThisSector, troop units sitting in this user's sector are dropped.
			    // Caravans there are kept.
			    if ((unitState & UnitFilterStateId.InThisSector) != UnitFilterStateId.InThisSector && unit .TargetUserId == AppModel.UserId &&
				     unit.StateInTargetSector != null && unit.TroopsPayload != null)
				    continue;
			    // Without InOtherSector, any unit sitting in another user's sector is dropped.
			    if ((unitState & UnitFilterStateId.InOtherSector) != UnitFilterStateId.InOtherSector && unit.TargetUserId != AppModel.UserId &&
				    unit.StateInTargetSector != null)
				    continue;
			    if ((unitOwner & UnitFilterOwnerId.ThisUser) != UnitFilterOwnerId.ThisUser && unit.OwnerUserId == AppModel.UserId)
				    continue;
			    // Allies are foreign caravans, or foreign reinforcements that do not carry this
			    // user's support.
			    if ((unitOwner & UnitFilterOwnerId.Ally) != UnitFilterOwnerId.Ally && unit.OwnerUserId != AppModel.UserId &&
				     (unit.TradingPayload != null || (unit.TroopsPayload != null &&
				                                      !unit.TroopsPayload.IsSupportedBy(AppModel.UserId) &&
				                                      unit.TroopsPayload.Order == TroopsOrderId.Reinforcement)))
				    continue;
			    // Enemies are foreign troops that neither carry this user's support nor have a
			    // reinforcement order.
			    if ((unitOwner & UnitFilterOwnerId.Enemy) != UnitFilterOwnerId.Enemy && unit.OwnerUserId != AppModel.UserId &&
				    unit.TroopsPayload != null && !unit.TroopsPayload.IsSupportedBy(AppModel.UserId)
                         && unit.TroopsPayload.Order != TroopsOrderId.Reinforcement)
				    continue;
			    // The order filter applies only to troop units, and TroopsOrderId.All turns it
			    // off. Caravans always pass this check.
			    if (unit.TroopsPayload != null && troopsOrder != unit.TroopsPayload.Order && troopsOrder != TroopsOrderId.All)
				    continue;
				units.Add(unit);
			}
		    return units;
	    }

	    /// <summary>
	    /// This user's own units add all their troops. Foreign units add only the contingent this
	    /// user put into them as support.
	    /// </summary>
	    public Troops.Troops UnitsToTroops(UserReadGuard cx, List<Unit> units) {
		    var result = new Troops.Troops();
		    foreach (var unit in units) {
			    if (unit.TroopsPayload != null) {
					if (unit.OwnerUserId == AppModel.UserId) {
						result.AddTroops(unit.TroopsPayload.Troops);
					} else {
						// Receiving user's reinforcements from other users
						var supportTroops = unit.TroopsPayload.GetSupportTroops(AppModel.UserId);
						if (supportTroops != null) {
							result.AddTroops(supportTroops.Troops);
						}
					}
			    }
		    }
		    return result;
	    }

		/// <summary>
		/// The checks run in order: raid location, then a negative target id, then a user or
		/// location. Raid branches return fixed times and skip the distance math, so no caps,
		/// one-minute floor or bunker time apply to them.
		/// </summary>
		public TimeSpan GetTimeSpan(TroopsPayload payload, long targetId, MapObjectTypeId targetTypeId, MapPos from, MapPos to, bool includingBunkerTroops = false, bool isDinamicMine = false)
		{
			bool fastMoving = false;
			if (targetTypeId == MapObjectTypeId.RaidLocation)
			{
				// The raid location can be null. The code then falls through to the configured
				// MinutesMovingToRaidLocation.
				var location = User.Raid[targetId];
				var settings = AppModel.Settings.Features.Unit;
				if (location != null) {
					// fast flying back
					var fastMovingFromRaidLocation = settings.MinutesMovingFromRaidLocation;
					// This applies only when leaving from the raid location itself, that is, on
					// the way back.
					if (location.MapPos.Equals(from) && fastMovingFromRaidLocation != null)
					{
						return TimeSpan.FromMinutes((double)fastMovingFromRaidLocation);
					}
					// fast flying to the first location with lvl 1
					var fastMovingToTheFirstLocation = settings.MinutesMovingToFirstRaidLocation;
					if (location.Level == 1 && fastMovingToTheFirstLocation != null)
					{
						return TimeSpan.FromMinutes((double)fastMovingToTheFirstLocation);
					}
					// fast flying to the locations with lvl 5. It should be temporary
					int maxLevel = User.Raid.MaxWonLevel;
					// For example, with MaxWonLevel 2, a level 3 location gets 10 seconds, while a
					// level 6 location does not.
					if (location.Level > maxLevel && location.Level <= FastRaidLocationMaxLevel) {
						return FastRaidLocationTime;
					}
				}
				var minutes = settings.MinutesMovingToRaidLocation;
				if (minutes != null) {
					return TimeSpan.FromMinutes((double)minutes);
				}
				// With no configured raid minutes, the trip uses the distance formula with the
				// fast-moving boost.
				fastMoving = true;
			}
			else if (targetId < 0)
			{
				// A negative target id always makes the trip fast.
				fastMoving = true;
			}
			else if (targetTypeId == MapObjectTypeId.UserOrLocation)
			{
				// Only trips without combat can be fast here: a null payload, a reinforcement or a
				// return.
				if (payload == null || payload.Order == TroopsOrderId.Reinforcement || payload.Order == TroopsOrderId.Return)
				{
					if (KnownUsersData.FriendUserIds != null)
					{
						fastMoving = KnownUsersData.FriendUserIds.Contains(targetId);
					}
					if (!fastMoving && User.Alliance.HasAlliance)
					{
						//Взлетать только если сам с альянс-чепухой.
						var userRank = User.Alliance.UserRankId;
						// Both this user and the target must hold a member rank (below Invited)
						// to get the speed-up.
						if (userRank != null && userRank < AllianceMemberRankId.Invited)
						{
							// Rank ids are compared by enum order. The target must be listed among
							// the members with a rank below Invited.
							fastMoving = User.Alliance.Membership.Members.Any(m => m.RankId < AllianceMemberRankId.Invited && m.UserId == targetId);
						}
					}
				}
			}


			return GetTimeSpan(payload, from, to, fastMoving, includingBunkerTroops, isDinamicMine);
		}

		/// <summary>
		/// The speed comes from the caravan payload. The caller decides whether the trip is fast.
		/// </summary>
		public TimeSpan GetTimeSpan(TradingPayload payload, MapPos from, MapPos to, bool fastMoving, bool includingBunkerTroops)
		{
			return GetTimeSpan(from, to, payload.CaravanSpeed, fastMoving, includingBunkerTroops);
		}

	    TimeSpan GetTimeSpan(TroopsPayload payload, MapPos from, MapPos to, bool fastMoving, bool includingBunkerTroops, bool isDinamicMine)
	    {
			// The speed is the slowest troop type's speed across the main and support troops.
			var speed = GetSpeed(payload, isDinamicMine);
		    return GetTimeSpan(from, to, speed, fastMoving, includingBunkerTroops);
	    }

	    /// <summary>
	    /// Minutes = distance / (speed × coefficient). For example, distance 120, speed 2 and
	    /// coefficient 1 give 60 minutes, and with a FastMovingBoost of 4 that becomes 15 minutes.
	    /// </summary>
	    static TimeSpan GetTimeSpan(MapPos from, MapPos to, double speed, bool fastMoving, bool includingBunkerTroops)
	    {
		    var distance = from.GetDistance(to);
		    var time = TimeSpan.FromMinutes(distance / (speed * AppModel.Settings.Features.UnitSpeedCoefficient));

		    var addStayTime = true;
			// A trip capped at 24 hours gets no bunker stay time added.
			if (time.TotalHours > 24)
			{
				time = TimeSpan.FromHours(24);
				addStayTime = false;
			}

		    if (fastMoving)
		    {
			    // Fast trips are divided in ticks by the boost, then capped at one hour. Hitting
			    // that cap also removes the stay time.
			    time = new TimeSpan(time.Ticks / AppModel.Settings.Features.Unit.FastMovingBoost);
			    if (time.TotalHours > 1)
			    {
				    time = TimeSpan.FromHours(1);
					addStayTime = false;
			    }
		    }

		    // The one-minute floor applies after both caps. It also catches a huge speed: an empty
		    // troop set gives double.MaxValue, and the time rounds to zero.
		    if (time.TotalMinutes < 1)
		    {
			    time = TimeSpan.FromMinutes( 1);
		    }
		    
		    if (addStayTime)
		    {
			    if (includingBunkerTroops)
			    {
					// BunkerUnitTime is added only when requested and when no cap was hit.
					time = time.Add(StaticData.Current.BunkerUnitTime);
			    }
		    }
		    return time;
	    }

	    public double GetSpeed(TroopsPayload payload, bool isDynamicMine = false)
	    {
		    // The main troops use the dynamic-mine flag. Each support contingent is then folded in
		    // with the running speed, always with the flag off, so the result is the minimum over
		    // all of them.
		    double speed = GetSpeed(payload.Troops, isDynamicMine);
			if (payload.SupportTroops != null)
			{
				foreach (var supportTroops in payload.SupportTroops)
				{
					speed = GetSpeed(supportTroops.Troops, false, speed);
				}
			}
		    return speed;
	    }

	    /// <summary>
	    /// The speed starts at double.MaxValue, so empty troops return double.MaxValue. Passing a
	    /// speed in narrows an existing minimum.
	    /// </summary>
	    public double GetSpeed(Troops.Troops troops, bool isDynamicMine = false, double speed = double.MaxValue)
	    {
		    foreach (var kvp in troops.CountByType)
		    {
			    var sceneObjectType = StaticData.GetObjectType(kvp.Key);
			    double compareSpeed = User.Troops.GetSpeed(sceneObjectType, isDynamicMine);
			    if (compareSpeed < speed)
			    {
				    speed = compareSpeed;
			    }
		    }
		    return speed;
	    }

	    public int GetTroopsAmount(Dictionary<int, long> troopsDictionary)
	    {
		    var result = 0;
		    foreach (var kvp in troopsDictionary) {
			    // Each long count is cast to int before it is added.
			    result += (int)kvp.Value;
		    }
		    return result;
	    }

	    public int GetAllyTroopsInSectorAmount() {
		    var result = 0;
				// These are troop units of allies in this user's sector, filtered through
				// GetUnits.
				var units = GetUnits(
					UnitFilterTypeId.Troops,
					UnitFilterStateId.InThisSector,
					UnitFilterOwnerId.Ally);
		    if (units.Count == 0)
		    {
			    return result;
		    }

			foreach (var unit in units) {
				foreach (var kvp in unit.TroopsPayload.Troops.CountByType) {
			    result += (int)kvp.Value;
				}
		    }
		    return result;
	    }

	    public int GetTroopsInBunkerAmount()
	    {
			// This user's own bunker troops in their own sector, filtered through GetUnits.
			var units = GetUnits(
				UnitFilterTypeId.Troops,
				UnitFilterStateId.InThisSector,
				UnitFilterOwnerId.ThisUser,
				TroopsOrderId.Bunker);
		    var result = 0;
		    for (var i = 0; i < units.Count; i++)
		    {
			    result += GetTroopsAmount(units[i].TroopsPayload.Troops.CountByType);
		    }
		    return result;
	    }

	    public int GetMovingCaravansCount() {
		    return GetMovingCaravans().Count();
	    }

	    public IEnumerable<Unit> GetMovingCaravans() {
		    // A caravan counts as moving while it goes forward, goes back or is being cancelled.
		    return WorldData.Units.Where(u => u.OwnerUserId == AppModel.UserId &&
				    u.TradingPayload != null && (u.StateMovingBack != null || u.StateMovingForward != null || u.StateCanceling != null));
	    }

	    public int GetForeignCaravansCount() {
		    // These are caravans aimed at this user, whoever owns them.
		    return WorldData.Units.Count(u => u.TargetUserId == AppModel.UserId &&
				    u.TradingPayload != null && (u.StateMovingBack != null || u.StateMovingForward != null || u.StateCanceling != null));
	    }

	    public int GetMovingAttacksCount() {
		    return GetMovingAttacks().Count();
	    }

	    public IEnumerable<Unit> GetMovingAttacks() {
		    // Self-targeted units, units with a zero target, and bunker and recon orders do not
		    // count as attacks.
		    return WorldData.Units.Where(u => u.OwnerUserId == AppModel.UserId && u.TroopsPayload != null &&
				    u.TroopsPayload.Order != TroopsOrderId.Bunker && u.TroopsPayload.Order != TroopsOrderId.Intelligence &&
				    u.OwnerUserId != u.TargetUserId && u.TargetUserId != 0 && (u.StateMovingForward != null || u.StateCanceling != null));
	    }

	    public int GetMovingReinforcementCount() {
		    // The target is not checked, so any foreign reinforcement in motion or being cancelled
		    // counts.
		    return WorldData.Units.Count(u => u.OwnerUserId != AppModel.UserId && u.TroopsPayload != null &&
				    u.TroopsPayload.Order == TroopsOrderId.Reinforcement && (u.StateMovingForward != null || u.StateCanceling != null));
	    }

	    public int GetMovingReconCount() {
		    return GetMovingRecon().Count();
	    }

	    public IEnumerable<Unit> GetMovingRecon() {
		    return WorldData.Units.Where(u => u.OwnerUserId == AppModel.UserId && u.TroopsPayload != null 
				    && u.TroopsPayload.Order == TroopsOrderId.Intelligence && (u.StateMovingForward != null || u.StateCanceling != null));
	    }

	    /// <summary>
	    /// Counts occupation units aimed at mine locations whose dynamic flag equals
	    /// dynamicLocation, that are not heading back, leaving out ignoreLocationId. The owner is
	    /// not checked.
	    /// </summary>
	    public int GetOccupationMineTargetsCount(long ignoreLocationId, bool dynamicLocation)
	    {
		    if (WorldData == null || WorldData.Units == null || WorldData.Units.Count == 0)
			    return 0;
		    var result = 0;
		    foreach (var unit in WorldData.Units)
		    {
			    // The location note is looked up first. Units whose target is not a mine are
			    // skipped before their payload is read.
			    var noteMine = AppModel.LocationNotes[unit.TargetLocationId];
			    if (noteMine == null || !noteMine.IsMine) continue;
			    if (unit.TargetIsLocation && unit.TroopsPayload.Order == TroopsOrderId.Occupation &&
			        unit.StateMovingBack == null && unit.TargetLocationId != ignoreLocationId
			        && (noteMine.MineInfo.IsDynamic == dynamicLocation))
				    result++;
		    }
		    return result;
	    }

	    public Resources GetResoucesAmountToReturn(Resources resources)
	    {
		    // A zero or negative Capacity returns the input object unchanged.
		    if (resources.Capacity() <= 0)
			    return resources;
		    // For example, money 500 sent, 800 already received today and a limit of 1000 give an
		    // excess of 300.
		    var moneyExcess = resources.Money + WorldData.IncomingResourcesToday.Money - AppModel.Settings.Features.Unit.DailyIncomingMoneyLimit;
		    var uraniumExcess = resources.Uranium + WorldData.IncomingResourcesToday.Uranium - AppModel.Settings.Features.Unit.DailyIncomingUraniumLimit;
		    var titaniteExcess = resources.Titanite + WorldData.IncomingResourcesToday.Titanite - AppModel.Settings.Features.Unit.DailyIncomingTitaniteLimit;
		    // Only money, uranium and titanite carry values. The other fields are built as zero
		    // before ThresholdMin is applied against a default Resources.
		    var res = new Resources(0, moneyExcess, uraniumExcess, titaniteExcess, 0, 0, 0);
		    res.ThresholdMin(new Resources());
		    return res;
	    }

	    public bool IsDailyLimitExceeded(Resources resources)
	    {
		    // Reaching a limit exactly is allowed. Only exceeding any one of the three resources
		    // returns true.
		    return resources.Money + WorldData.IncomingResourcesToday.Money > AppModel.Settings.Features.Unit.DailyIncomingMoneyLimit ||
					resources.Uranium + WorldData.IncomingResourcesToday.Uranium > AppModel.Settings.Features.Unit.DailyIncomingUraniumLimit ||
					resources.Titanite + WorldData.IncomingResourcesToday.Titanite > AppModel.Settings.Features.Unit.DailyIncomingTitaniteLimit;
	    }

	    public bool IsCancelable(long unitId)
	    {
			var unit = GetUnit(unitId);
			if (unit == null) {
				return false;
			}
			var isCaravan = unit.TradingPayload != null;
			// A caravan that carries a trading offer can never be cancelled.
			if (isCaravan && unit.TradingOfferPayload != null) {
				return false;
			}
		    if (unit.StateMovingForward == null)
			    return false;
		    if (unit.StateMovingForward.Canceling)
			    return false;
		    
		    var serverTime = AppModel.ServerTime.UtcNow;
			// When the cancel feature is on and the black market defines the cancel item, the time
			// window below no longer applies.
			var isCancelingForBugUnitItemOn = AppModel.Settings.Features.CancelUnitEnabled && StaticData.Current.BlackMarketData.GetType((int)BlackMarketItemId.CancelUnit) != null;
		    var cancelationPeriod = AppModel.Settings.Features.Unit.CancelationPeriod;
		    // For example, with a 5-minute period, a unit that left 6 minutes ago is not
		    // cancelable unless the cancel item is available.
		    if (serverTime - unit.StateMovingForward.DepartureTime >= cancelationPeriod && !isCancelingForBugUnitItemOn)
			    return false;
		    
		    var unitConfiguration = AppModel.Settings.Features.Unit;
		    // Caravans also need trading cancellation to be enabled, and when it is item-only,
		    // they need the item as well.
		    if (isCaravan) {
				if (!unitConfiguration.TradingUnitCancellationEnabled)
				{
					return false;
				}
		    	if (unitConfiguration.TradingCancelationForItemOnly && !isCancelingForBugUnitItemOn) {
		    		return false;
				}
			}
		    return true;
	    }

	    /// <summary>
	    /// Consumption is the Money part of the troops' expense, compared as a negative number
	    /// against the negated limit. For example, a limit of 100 and an expense of -150.4 round to
	    /// -150, which is below -100, so the limit is reached.
	    /// </summary>
	    public bool TroopsLimitIsReached(UserReadGuard user, int target, TroopsPayload payload, Troops.Troops bunkerTroops = null)
	    {
		    Troops.Troops allTroops;
		    LocationNote note = null;
		    if (target < 0)
		    {
			    // A negative target is a location id, looked up by its absolute value.
			    var id = -target;
			    note = AppModel.LocationNotes[id];
			    if (note != null)
			    {
				    if (note.IsCity || note.IsTower)
				    {
						double consumption;
						int allowedConsumption;
					    var armySize = User.Technologies.GetArmySizeLimit();
						// Emitter limits are indexed by tower level minus one. A limit of zero
						// returns false at once, without the single or cooperative checks.
						allowedConsumption = note.IsTower ? armySize.EmitterLimits[note.TowerInfo.Level - 1] : armySize.AllianceCityLimit;
						if (allowedConsumption != 0)
						{
							// Main troops, or an empty set when they are null, plus every support
							// contingent, plus any bunker troops.
							allTroops = payload.SupportTroops != null ? payload.SupportTroops.Aggregate(new Troops.Troops(payload.Troops ?? new Troops.Troops()), (t, s) => { t.AddTroops(s.Troops); return t; }) : new Troops.Troops(payload.Troops);
							if (bunkerTroops != null)
							{
								allTroops.AddTroops(bunkerTroops);
							}
							var expense = user.Troops.GetPureTroopsConsumption(allTroops);
							consumption = Math.Round(expense.Money);
							//Сравнение по модулю не работает, если силы уже в текущей ячейке
							if (consumption < -allowedConsumption && Math.Abs(consumption) > double.Epsilon)
								return true;
						}
						return false;
				    }
			    }
		    }

		    //Электростанции и Столица, крепость расходы больше 0
		    var currentLimits = User.Technologies.GetArmySizeLimit();
			// The single limit is checked only for payloads without support troops, and the
			// cooperative limit only for payloads with them.
			if (currentLimits.SingleLimit != 0) {
				var consumption = payload.SupportTroops == null;
				if (consumption) {
					var expense = new Resources();
					if (payload.Troops != null) {
						expense.Add(user.Troops.GetPureTroopsConsumption(payload.Troops));
					}
					if (bunkerTroops != null) {
						expense.Add(user.Troops.GetPureTroopsConsumption(bunkerTroops));
					}
					var roundedCons = Math.Round(expense.Money);
					if (roundedCons < -currentLimits.SingleLimit && Math.Abs(roundedCons) > double.Epsilon)
						return true;
				}
			}
			
			if(currentLimits.CooperativeMineLimit != 0)
		    {
			    if (payload.SupportTroops != null)
			    {
				    allTroops = payload.SupportTroops.Aggregate(new Troops.Troops(payload.Troops), (t, s) => { t.AddTroops(s.Troops); return t; });
					if (bunkerTroops != null)
					{
						allTroops.AddTroops(bunkerTroops);
					}
					var expense = user.Troops.GetPureTroopsConsumption(allTroops);
					var roundedCons = Math.Round(expense.Money);
					if (roundedCons < -currentLimits.CooperativeMineLimit && Math.Abs(roundedCons) > double.Epsilon)
						return true;
				}
			}
		    return false;
	    }

	    public int GetTroopsLimitConsumption(int target, bool isCooperativeAttack = false)
	    {
		    // Unlike TroopsLimitIsReached, a non-negative target is looked up in the location
		    // notes too.
		    var note = AppModel.LocationNotes[target >= 0 ? target : -target];
		    var armySize = User.Technologies.GetArmySizeLimit();
		    if (note != null)
		    {
			    if (note.IsTower)
			    {
				    return armySize.EmitterLimits[note.TowerInfo.Level - 1];
			    }

			    if (note.IsCity)
			    {
				    return armySize.AllianceCityLimit;
			    }
		    }
		    // Targets that are not towers or cities fall back to the cooperative or single limit.
		    return isCooperativeAttack ? armySize.CooperativeMineLimit : armySize.SingleLimit;
	    }

		/// <summary>
		/// Проверка того, что юзера можно атаковать. Возвращает <b>false</b>,
		/// если юзер под защитой новичка, Вы — нет, и он <b>не является врагом</b>. В остальных случаях возвращает <b>true</b>
		/// </summary>
		public bool CanAttack(UserNote note)
		{
			// An enemy entry counts only when its EditTime is set. It is checked first, so it
			// overrides novice protection.
			if (KnownUsersData.EnemyUserData.Any(x => x.UserId == note.Id && x.EditTime != null)) 
				return true;
			if (AppModel.UserNotes.IsUserUnderNoviceProtection(note) && !User.Experience.IsUserUnderNoviceProtection()) 
				return false;
			return true;
		}
	}
}
