/*
 * Provides read-only game calculations over the user's cached locations: lookups by id, timed
 * resource mines, dynamic mines that an occupying unit drains, antigen transfers between towers,
 * and tower and fortification upgrades. Most methods read a location's GameData together with
 * StaticData.Current tables and AppModel settings, so they have no side effects. Classic mine
 * figures are measured against AppModel.ServerTime.UtcNow, while dynamic mine, tower and
 * fortification timing uses the user's GameData.NormalizationTime. Many helpers build on each
 * other; for example, the mine collection amounts come from GetMineResourcePerHour and the
 * last-collection and stop-time helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Locations.Mines;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Locations.Towers;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Locations
{
    /// <summary>
    /// Abstract base for location wrappers; holds the location cache and radar fields but offers no
    /// public way to change them here, leaving that to derived classes through the protected
    /// setters.
    /// </summary>
    public abstract class LocationWrapperReadOnly 
    {
        public static readonly TimeSpan UpdateTimeOut = TimeSpan.FromMinutes(5);
        public UserEvent RadarLocationLoaded = new UserEvent("LocationWrapper.RadarLocationLoaded");
        public UserEvent LocationsChanged = new UserEvent("LocationWrapper.LocationsChanged");

        /// <summary>
        /// The user's game data, taken from the user in the constructor; the dynamic mine, tower
        /// and fortification checks read its NormalizationTime and WorldData.Units.
        /// </summary>
        protected UserGameData GameData;

        protected LocationWrapperReadOnly(
            User user,
            SectorWrapper sector
            )
        {
            // Starts with an empty cache and radar level 0, so the indexer and GetByIds return
            // nothing until a derived class fills the list.
            CachedLocations = new List<Location>();
            CachedRadarLevel = 0;

            GameData = user.GameData.MustBeUpdatable();
        }

        public List<Location> CachedLocations { get; private set; }
        public int CachedRadarLevel { get; protected set; }
        public List<long> CachedRadarLocationsIds { get; protected set; }
        public DateTime RadarLocationsLastUpdate { get; protected set; }

        /// <summary>
        /// Linear search of the cache that returns null for an unknown id; if an id appears twice,
        /// the first entry wins.
        /// </summary>
        public Location this[long locationId]
        {
            get { return CachedLocations.FirstOrDefault(l => l.Id == locationId); }
        }

        /// <summary>
        /// Returns the first unit in the given location's own WorldData that has a target-sector
        /// state and targets a user or location with the given owner and target user ids; returns
        /// null if none match.
        /// </summary>
        public Unit FindInSectorUnit(Location location, long ownerId, long targetId)
        {
            return location.GameData.WorldData.Units.Find(
                u => u.StateInTargetSector != null
                     && u.OwnerUserId == ownerId
                     && u.TargetUserId == targetId
                     && u.TargetTypeId == MapObjectTypeId.UserOrLocation);
        }

        /// <summary>
        /// Null or empty input gives a new empty list; otherwise the result keeps the order of the
        /// ids, leaves out ids not in the cache, and repeats a location once per duplicate id.
        /// </summary>
        public List<Location> GetByIds(ICollection<long> ids)
        {
            if (ids is null || ids.Count == 0)
            {
                return new List<Location>();
            }

            return ids
                .Select(id => this[id])
                .Where(location => location != null)
                .ToList();
        }

        #region Mines

        /// <summary>
        /// Remaining yield is the hours left until the stop time times the hourly rate. Example: 10
        /// hours before stop at 20 per hour gives 200; at or after the stop time the result is 0.
        /// </summary>
        public double GetMineRemainingResources(Location location)
        {
            var timeNow = AppModel.ServerTime.UtcNow;
            var stopTime = GetMineStopTime(location);

            if (stopTime <= timeNow)
            {
                return 0;
            }

            var aliveTime = (stopTime - timeNow).TotalHours;
            var resourcePerHour = GetMineResourcePerHour(location);

            return aliveTime * resourcePerHour;
        }

        /// <summary>
        /// Same calculation as the Location overload, using the note's MineInfo instead of location
        /// game data.
        /// </summary>
        public double GetMineRemainingResources(LocationNote location)
        {
            var timeNow = AppModel.ServerTime.UtcNow;
            var stopTime = GetMineStopTime(location);

            if (stopTime <= timeNow)
            {
                return 0;
            }

            var aliveTime = (stopTime - timeNow).TotalHours;
            var resourcePerHour = GetMineResourcePerHour(location);

            return aliveTime * resourcePerHour;
        }

        /// <summary>
        /// With a nonzero collection limit, the result is collected resources as a percentage of
        /// that limit, for example 240 of 480 gives 50. With a zero limit, it instead counts time
        /// against a 24-hour day, for example 6 hours since the last collection (or since
        /// occupation) gives 25.
        /// </summary>
        public double GetMineResourceBufferFilledPercent(Location location)
        {
            var locationGameData = location.GameData;
            double result;
            if (Math.Abs(locationGameData.MineData.CollectedResourceLimit) > double.Epsilon)
            {
                result = GetMineResourceCollected(location) * 100 / locationGameData.MineData.CollectedResourceLimit;
            }
            else
            {
                double empty;
                if (locationGameData.MineData.LastCollectionTime.HasValue)
                {
                    var totalTime = AppModel.ServerTime.UtcNow - locationGameData.MineData.LastCollectionTime.Value;
                    empty = (totalTime.TotalHours * 100) / 24;
                }
                else
                {
                    empty = ((AppModel.ServerTime.UtcNow - locationGameData.OccupationStartTime.Value).TotalHours * 100) / 24;
                }
                result = empty;
            }

            return result;
        }

        /// <summary>
        /// Hours since the last collection times the hourly rate, clamped to the range from 0 up to
        /// CollectedResourceLimit. Example: 30 hours at 20 per hour is 600, which a limit of 480
        /// cuts to 480. A null location gives 0.
        /// </summary>
        public double GetMineResourceCollected(Location location)
        {
            if (location == null)
            {
                return 0;
            }

            var locationGameData = location.GameData;
            var hours = GetMineHoursAfterLastCollection(location);
            var resourcePerHour = GetMineResourcePerHour(location);
            // The hours count can be very large when the mine was never collected or occupied,
            // because GetMineLastCollectionTime then falls back to DateTime.MinValue; the cap
            // below keeps the result within the limit.
            var hasCollected = hours * resourcePerHour;
            if (hasCollected > locationGameData.MineData.CollectedResourceLimit)
            {
                hasCollected = locationGameData.MineData.CollectedResourceLimit;
            }
            else if (hasCollected < 0)
            {
                hasCollected = 0;
            }

            return hasCollected;
        }

        /// <summary>
        /// Spreads the mine's total resources evenly over its lifetime. Example: 2400 total over 5
        /// days is 2400 / 5 / 24 = 20 per hour.
        /// </summary>
        public double GetMineResourcePerHour(Location location)
        {
            var locationGameData = location.GameData;
            return locationGameData.MineData.ResourceTotal / locationGameData.MineData.TimeToLiveDays / 24;
        }

        public double GetMineResourcePerHour(LocationNote location)
        {
            return location.MineInfo.ResourceTotal / location.MineInfo.TimeToLiveDays / 24;
        }

        /// <summary>
        /// Measures up to the current collection time, which never goes past the stop time, so a
        /// mine that has expired stops accruing hours.
        /// </summary>
        public double GetMineHoursAfterLastCollection(Location location)
        {
            return (GetMineCurrentCollectionTime(location) - GetMineLastCollectionTime(location)).TotalHours;
        }

        /// <summary>
        /// The earlier of two times: when a full collection period has passed since the last
        /// collection, and when the mine stops.
        /// </summary>
        public DateTime GetMineNextMaxCollectionTime(Location location)
        {
            var lastCollectionTime = GetMineLastCollectionTime(location);
            var maxCollectionTime = lastCollectionTime + TimeSpan.FromHours(GetMineCollectionPeriodHours(location));
            var stopTime = GetMineStopTime(location);
            return stopTime < maxCollectionTime ? stopTime : maxCollectionTime;
        }

        /// <summary>
        /// Artifact mines always use a fixed 24-hour period; other kinds use the hours needed to
        /// reach the collection limit. Example: a limit of 480 at 20 per hour gives 24 hours.
        /// </summary>
        public double GetMineCollectionPeriodHours(Location location)
        {
            var locationGameData = location.GameData;

            if (StaticData.Current.MineData.GetMineType(locationGameData.MineData.TypeId).Kind == MineKindId.Artifact)
            {
                return 24;
            }

            var resourcePerHour = GetMineResourcePerHour(location);

            return locationGameData.MineData.CollectedResourceLimit / resourcePerHour;
        }

        /// <summary>
        /// The earliest allowed next collection: the last collection time plus the mine's
        /// CollectionTimeDelayHours.
        /// </summary>
        public DateTime GetMineNextCollectionTime(Location location)
        {
            var locationGameData = location.GameData;

            var lastCollectionTime = GetMineLastCollectionTime(location);
            var nextCollectionTime = lastCollectionTime + TimeSpan.FromHours(locationGameData.MineData.CollectionTimeDelayHours);
            return nextCollectionTime;
        }

        /// <summary>
        /// Falls back from the last collection time to the occupation start, and then to
        /// default(DateTime) (DateTime.MinValue) if neither is set.
        /// </summary>
        public DateTime GetMineLastCollectionTime(Location location)
        {
            var locationGameData = location.GameData;
            return locationGameData.MineData.LastCollectionTime ?? locationGameData.OccupationStartTime ?? new DateTime();
        }

        /// <summary>
        /// Server time clamped to the mine's stop time, so every elapsed-time figure built on it
        /// stops at the end of the mine's life.
        /// </summary>
        public DateTime GetMineCurrentCollectionTime(Location location)
        {
            var date = AppModel.ServerTime.UtcNow;
            var stopTime = GetMineStopTime(location);
            return date < stopTime ? date : stopTime;
        }

        /// <summary>
        /// A mine stops TimeToLiveDays after it was found.
        /// </summary>
        public DateTime GetMineStopTime(Location location)
        {
            var locationGameData = location.GameData;
            return locationGameData.MineData.TimeFound + TimeSpan.FromDays(locationGameData.MineData.TimeToLiveDays);
        }

        public DateTime GetMineStopTime(LocationNote location)
        {
            return location.MineInfo.TimeFound + TimeSpan.FromDays(location.MineInfo.TimeToLiveDays);
        }

        /// <summary>
        /// Null for a null location; the value turns negative once the stop time has passed.
        /// </summary>
        public TimeSpan? GetLeftMineStopTime(Location location)
        {
            return location == null ? null : (TimeSpan?)(GetMineStopTime(location) - AppModel.ServerTime.UtcNow);
        }

        /// <summary>
        /// Time until GetMineNextMaxCollectionTime; negative when that moment is already past, null
        /// for a null location.
        /// </summary>
        public TimeSpan? GetMineLeftMaxCollectionTime(Location location)
        {
            return location == null ? null : (TimeSpan?)(GetMineNextMaxCollectionTime(location) - AppModel.ServerTime.UtcNow);
        }

        /// <summary>
        /// Time until the next allowed collection; negative when collection is already allowed,
        /// null for a null location.
        /// </summary>
        public TimeSpan? GetMineLeftNextCollectionTime(Location location)
        {
            return location == null ? null : (TimeSpan?)(GetMineNextCollectionTime(location) - AppModel.ServerTime.UtcNow);
        }

        /// <summary>
        /// True once at least 12 hours have passed since the last collection, counting only up to
        /// the mine's stop time.
        /// </summary>
        public bool CheckLastMaxCollectionTime(Location location)
        {
            return GetMineHoursAfterLastCollection(location) >= 12;
        }

        #endregion

        #region Towers

        /// <summary>
        /// Applies the rate only when it is below 1; a rate of 1 or more leaves the antigen
        /// unchanged. Example: 100 antigen at rate 0.8 gives 80.
        /// </summary>
        public double GetAntigenTransferPenalty(double antigen, double distance, int sourceLevel, int destLevel)
        {
            var rate = GetAntigenTransferPenaltyRate(distance, sourceLevel, destLevel);
            return rate < 1 ? antigen * rate : antigen;
        }

        /// <summary>
        /// The distance is turned into a whole step index by dividing by
        /// AntigenTransferDistanceStep and truncating, which then selects an entry from the penalty
        /// table. Sending to a higher-level tower adds a per-level term. Example: distance 250 with
        /// step 100 gives index 2; if table[2] were 0.7, a destination two levels higher at 0.05
        /// per level adds 0.1, so the rate is 0.8.
        /// </summary>
        public double GetAntigenTransferPenaltyRate(double distance, int sourceLevel, int destLevel)
        {
            var towerData = StaticData.Current.TowerData;
            var step = (int)(distance / towerData.AntigenTransferDistanceStep);
            // Distances past the end of the table return 1, which GetAntigenTransferPenalty treats
            // as no reduction.
            if (step >= towerData.AntigenTransferPenaltyForDistanceSteps.Length)
            {
                return 1;
            }

            double distPenalty = towerData.AntigenTransferPenaltyForDistanceSteps[step];
            double levelPenalty = destLevel > sourceLevel ? ((destLevel - sourceLevel) * towerData.AntigenTransferPenaltyPerTowerLevel) : 0;
            var rate = distPenalty + levelPenalty;

            return rate;
        }

        #endregion

        #region Dynamic mines

        /// <summary>
        /// An id not in the cache counts as not a dynamic mine, rather than throwing.
        /// </summary>
        public bool CheckDynamicMine(long locationId)
        {
            var loc = this[locationId];
            if (loc is null || CheckDynamicMine(loc) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A location counts as a dynamic mine only when it is not finalized and it carries both
        /// MineData and DynamicMineData; the dynamic mine helpers below check this before they read
        /// DynamicMineData.
        /// </summary>
        public bool CheckDynamicMine(Location location)
        {
            if (location.GameData.Finalized)
            {
                return false;
            }

            if (location.GameData.MineData is null || location.GameData.MineData.DynamicMineData is null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The note version relies on the IsDynamic flag in MineInfo instead of a DynamicMineData
        /// object.
        /// </summary>
        public bool CheckDynamicMine(LocationNote location)
        {
            if (location.Finalized)
            {
                return false;
            }

            if (location.MineInfo is null || location.MineInfo.IsDynamic == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns 0 for anything that is not an active dynamic mine; callers below throw on a zero
        /// speed rather than divide by it.
        /// </summary>
        public double GetDynamicMineSpped(Location location)
        {
            if (CheckDynamicMine(location) == false)
            {
                return 0;
            }

            return location.GameData.MineData.DynamicMineData.MiningSpeed;
        }

        /// <summary>
        /// Looks up the occupying unit itself; with no occupant the capacity is 0.
        /// </summary>
        public double GetDynamicMineMaxCollectedCapacity(Location location)
        {
            return GetDynamicMineMaxCollectedCapacity(location, GetOccupiedDynamicMineUnit(location));
        }
        /// <summary>
        /// Capacity is what the unit's troops can carry for the mine's resource type, using the
        /// mine's per-troop-type bonus and the configured resource coefficients, capped by what
        /// remains in the mine. A missing resource type counts as Money. A unit without troops
        /// gives 0.
        /// </summary>
        public double GetDynamicMineMaxCollectedCapacity(Location location, Unit occupantUnit)
        {
            if (occupantUnit is null)
            {
                return 0;
            }

            var maxResources = location.GameData.MineData.DynamicMineData.Resources;
            var capacityBonus = location.GameData.MineData.DynamicMineData.CapacityBonusByTroopsTypeId;
            var resCoeffs = AppModel.Settings.Features.DynamicMines.GetDynamicMinesResourcesCoeffs();

            if (occupantUnit.TroopsPayload is null || occupantUnit.TroopsPayload.Troops is null)
            {
                return 0;
            }

            var troops = occupantUnit.TroopsPayload.Troops;
            var resourceTypeId = location.GameData.MineData.ResourceTypeId ?? ResourceTypeId.Money;

            var capacity = Math.Min(troops.GetTroopsCapacity(capacityBonus, resourceTypeId, resCoeffs), maxResources);

            return capacity;
        }

        /// <summary>
        /// The amount mined is the time since occupation, minus the configured animation delay,
        /// times the mining speed. It is capped at the occupant's capacity and rounded down.
        /// Example: occupied 5 hours ago, a 1-hour delay and speed 10 give 4 × 10 = 40; a capacity
        /// of 30 makes it 30.
        /// </summary>
        public double GetDynamicMineCollectedResources(Location location)
        {
            if (CheckDynamicMine(location) == false)
            {
                return 0;
            }

            var occupantUnit = GetOccupiedDynamicMineUnit(location);
            if (occupantUnit is null)
            {
                return 0;
            }

            var miningSpeed = GetDynamicMineSpped(location);
            if (miningSpeed == 0)
            {
                throw new ClientLogicException("Mining speed is 0");
            }

            // Elapsed time is measured against the user's NormalizationTime rather than the server
            // clock used by the classic mine methods.
            var currentTime = GameData.NormalizationTime;
            var occupationStart = location.GameData.OccupationStartTime ?? new DateTime();
            var animationDelay = AppModel.Settings.Features.DynamicMines.GetMiningDelayHours();

            // During the delay window nothing counts as mined, and the elapsed time before it is
            // not credited later either.
            if (currentTime - occupationStart <= TimeSpan.FromHours(animationDelay))
            {
                return 0;
            }

            var maxToCollect = (double)GetDynamicMineMaxCollectedCapacity(location, occupantUnit);
            var miningDelta = (currentTime - occupationStart - TimeSpan.FromHours(animationDelay)).TotalHours;
            var collected = Math.Floor(Math.Min(maxToCollect, miningDelta * miningSpeed));

            return collected;
        }

        /// <summary>
        /// Returns null when the location is not an active dynamic mine or has no occupant.
        /// Otherwise it returns the first unit in the user's own WorldData, owned by the occupant,
        /// that has a target-sector state and targets this location.
        /// </summary>
        public Unit GetOccupiedDynamicMineUnit(Location location)
        {
            if (CheckDynamicMine(location) == false || location.GameData.OccupantUserId.HasValue == false)
            {
                return null;
            }

            var occupantUserId = location.GameData.OccupantUserId.Value;

            var occupantUnit = GameData.WorldData.Units.FirstOrDefault(
                u => u.StateInTargetSector != null
                     && u.OwnerUserId == occupantUserId
                     && u.TargetLocationId == location.Id);

            return occupantUnit;
        }

        /// <summary>
        /// Predicts when the occupant will finish mining, and through the out values how much it
        /// will carry and whether that empties the mine. Both out values are set on every path that
        /// returns.
        /// </summary>
        public DateTime? GetDynamicMineCollectionStopTime(Location location, out Resources collectedResources, out bool exhausted)
        {
            if (CheckDynamicMine(location) == false)
            {
                collectedResources = null;
                exhausted = false;
                return null;
            }

            var mineData = location.GameData.MineData;
            var occupantUnit = GetOccupiedDynamicMineUnit(location);

            if (occupantUnit is null || occupantUnit.TroopsPayload is null || occupantUnit.TroopsPayload.Troops is null)
            {
                collectedResources = null;
                // With no usable occupant there is no stop time, but the mine is still reported as
                // exhausted if its remaining resources are zero.
                exhausted = location.GameData.MineData.DynamicMineData.Resources == 0;
                return null;
            }

            var troops = occupantUnit.TroopsPayload.Troops;

            var maxResourceToCollect = mineData.DynamicMineData.Resources;
            var miningSpeed = location.GameData.MineData.DynamicMineData.MiningSpeed;

            if (miningSpeed == 0)
            {
                throw new ClientLogicException("Mining speed is zero");
            }

            var capacityBonus = location.GameData.MineData.DynamicMineData.CapacityBonusByTroopsTypeId;
            var resourceTypeId = mineData.ResourceTypeId ?? ResourceTypeId.Money;
            var resCoeffs = AppModel.Settings.Features.DynamicMines.GetDynamicMinesResourcesCoeffs();

            // The load is the troop capacity capped by the mine's remaining resources and rounded
            // down to a whole amount.
            var maxSpaceCountToCollect = Math.Floor(Math.Min(troops.GetTroopsCapacity(capacityBonus, resourceTypeId, resCoeffs), maxResourceToCollect));

            collectedResources = Resources.FromType(resourceTypeId, maxSpaceCountToCollect);
            // True when the load cap is exactly the remaining resources, meaning this visit
            // empties the mine; a troop capacity above the remainder also lands here because of
            // the Min.
            exhausted = maxResourceToCollect == maxSpaceCountToCollect;

            // A zero load finishes at once, so the occupation start itself is returned and no
            // division happens.
            if (maxSpaceCountToCollect == 0)
            {
                return location.GameData.OccupationStartTime;
            }

            // Example: a load of 30 at speed 10 takes 3 hours; with a 1-hour delay the stop time
            // is occupation start plus 4 hours.
            var timeToCollect = maxSpaceCountToCollect / miningSpeed;
            var animationDelay = AppModel.Settings.Features.DynamicMines.GetMiningDelayHours();

            var date = location.GameData.OccupationStartTime ?? new DateTime();

            return date.AddHours(timeToCollect + animationDelay);
        }

        #endregion

        #region Towers

        /// <summary>
        /// Checks whether the next level of the given fortification type can be built: level 1 if
        /// the tower lacks that fortification, otherwise the current level plus one. Both the tower
        /// level and any required levels of other fortifications must be met.
        /// </summary>
        public bool IsImplementedRequiredConditions(Location location, TowerFortificationTypeId typeId)
        {
            var locationTowerFortifications = location.GameData.TowerData.FortificationData.Fortifications;
            var towerLevel = location.GameData.TowerData.Level;

            var locationFortification = !locationTowerFortifications.IsNullOrEmpty()
                ? locationTowerFortifications.FirstOrDefault(f => f.TypeId == typeId)
                : null;

            var fortificationLevelInfo = locationFortification != null
                ? StaticData.Current.TowerData.GetFortificationLevelInfo(typeId, locationFortification.Level + 1)
                : StaticData.Current.TowerData.GetFortificationLevelInfo(typeId, 1);

            if (towerLevel < fortificationLevelInfo.RequiredTowerLevel)
            {
                return false;
            }

            if (!fortificationLevelInfo.RequiredLevelFortifications.IsNullOrEmpty())
            {
                //return for first fortification level
                if (locationTowerFortifications.IsNullOrEmpty())
                {
                    return false;
                }

                //if one of facts is not exists or not have required level than return false
                if (fortificationLevelInfo.RequiredLevelFortifications.Any(required => !locationTowerFortifications
                        .Exists(ef => (int)ef.TypeId == required.Key && !(ef.Level < required.Value))))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds up, over the tower's fortifications above level 0, the defence bonus each level
        /// grants to the troop's group. The result is 0 when the feature is disabled or the tower
        /// has no fortifications.
        /// </summary>
        public double GetTowerDefenceBonus(Location tower, SceneObjectType troopType)
        {
            var enabled = AppModel.Settings.Features.Towers.FortificationEnabled;
            if (enabled == false || tower.GameData.TowerData == null || tower.GameData.TowerData.FortificationData == null || tower.GameData.TowerData.FortificationData.Fortifications.IsNullOrEmpty())
            {
                return 0;
            }

            var fortificationData = tower.GameData.TowerData.FortificationData;
            var troopsGroupId = (int)troopType.TroopsInfo.GroupId;
            var bonus = 0;

            foreach (var towerFortification in fortificationData.Fortifications)
            {
                if (towerFortification.Level == 0)
                {
                    continue;
                }

                var levelInfo = StaticData.Current.TowerData.GetFortificationLevelInfo(towerFortification.TypeId, towerFortification.Level);
                // A troop group missing from the table leaves groupBonus at 0, so it adds nothing.
                levelInfo.DefenceTroopsBonusByGroupId.TryGetValue(troopsGroupId, out var groupBonus);
                bonus += groupBonus;
            }
            return bonus;
        }

        #endregion

        /// <summary>
        /// In progress means both upgrade times are set and the finish time is still after
        /// NormalizationTime. A null tower, game data or tower data throws rather than returning
        /// false.
        /// </summary>
        public bool IsTowerInProgress(Location tower)
        {
            if (tower is null || tower.GameData is null || tower.GameData.TowerData is null)
            {
                throw new ArgumentNullException("tower");
            }

            return tower.GameData.TowerData.UpgradeStartTime.HasValue
                   && tower.GameData.TowerData.UpgradeFinishTime.HasValue
                   && tower.GameData.TowerData.UpgradeFinishTime > GameData.NormalizationTime;
        }

        #region Fortifications

        /// <summary>
        /// Same rule as IsTowerInProgress, applied to one fortification: both times set and finish
        /// after NormalizationTime.
        /// </summary>
        public bool IsForticationInProgress(TowerFortification fort)
        {
            if (fort is null)
            {
                throw new ArgumentNullException("fort");
            }

            return fort.FinishUpgradeTime.HasValue
                   && fort.StartUpgradeTime.HasValue
                   && fort.FinishUpgradeTime.Value > GameData.NormalizationTime;
        }

        /// <summary>
        /// A fortification type the tower does not have yet counts as not in progress. Unlike the
        /// other checks, a null FortificationData is not tested here.
        /// </summary>
        public bool IsForticationInProgress(Location tower, TowerFortificationTypeId fortificationTypeId)
        {
            if (tower is null || tower.GameData is null || tower.GameData.TowerData is null)
            {
                throw new ArgumentNullException("tower");
            }

            var loc = tower.GameData.TowerData.FortificationData.Fortifications.FirstOrDefault(fortification => fortification.TypeId == fortificationTypeId);

            return loc != null
                   && loc.FinishUpgradeTime.HasValue
                   && loc.StartUpgradeTime.HasValue
                   && loc.FinishUpgradeTime.Value > GameData.NormalizationTime;
        }

        /// <summary>
        /// Progress is the elapsed share of the upgrade's total duration, and a negative value is
        /// returned as 0. Example: a 10-hour upgrade started 4 hours ago gives 0.4. Values above 1
        /// are returned as they are. It throws unless both upgrade times are set.
        /// </summary>
        public double GetTowerUpgradeProgress(Location tower)
        {
            if (tower is null || tower.GameData is null || tower.GameData.TowerData is null)
            {
                throw new ArgumentNullException("tower");
            }

            if (tower.GameData.TowerData.UpgradeStartTime.HasValue == false
                || tower.GameData.TowerData.UpgradeFinishTime.HasValue == false)
            {
                throw new InvalidOperationException("Tower is not in progress");
            }

            var taken = tower.GameData.TowerData.UpgradeFinishTime.Value - tower.GameData.TowerData.UpgradeStartTime.Value;
            var resolved = (tower.GameData.TowerData.UpgradeStartTime != null
               ? (GameData.NormalizationTime - tower.GameData.TowerData.UpgradeStartTime.Value)
               : (TimeSpan?)null).Value;
            var progress = resolved.TotalSeconds / taken.TotalSeconds;

            return progress > 0 ? progress : 0;
        }

        /// <summary>
        /// Time until the upgrade finishes, clamped at zero once it is past; it throws unless both
        /// upgrade times are set.
        /// </summary>
        public TimeSpan GetTowerUpgradeLeftTime(Location tower)
        {
            if (tower is null || tower.GameData is null || tower.GameData.TowerData is null)
            {
                throw new ArgumentNullException("tower");
            }

            if (tower.GameData.TowerData.UpgradeStartTime.HasValue == false
                || tower.GameData.TowerData.UpgradeFinishTime.HasValue == false)
            {
                throw new InvalidOperationException("Tower is not in progress");
            }

            var taken = tower.GameData.TowerData.UpgradeFinishTime.Value - GameData.NormalizationTime;
            return taken.TotalSeconds > 0 ? taken : TimeSpan.Zero;
        }

        /// <summary>
        /// Returns null if the tower has no fortification of that type; the overloads that take a
        /// type then throw ArgumentNullException on that null.
        /// </summary>
        public TowerFortification GetFortification(Location location, TowerFortificationTypeId fortificationTypeId)
        {
            if (location == null || location.GameData == null || location.GameData.TowerData == null)
            {
                throw new ArgumentNullException("location");
            }

            var fortification = location.GameData.TowerData.FortificationData.Fortifications
                .FirstOrDefault(f => f.TypeId == fortificationTypeId);

            return fortification;
        }

        public double GetFortificationUpgradeProgress(Location location, TowerFortificationTypeId fortificationTypeId)
        {
            return GetFortificationUpgradeProgress(GetFortification(location, fortificationTypeId));
        }

        /// <summary>
        /// Same ratio as GetTowerUpgradeProgress, but any value outside the range from just above 0
        /// up to 1 comes back as 0.
        /// </summary>
        public double GetFortificationUpgradeProgress(TowerFortification fort)
        {
            const double MaxProgress = 1.0;

            if (fort is null)
            {
                throw new ArgumentNullException("fort");
            }

            if (fort.StartUpgradeTime.HasValue == false
                || fort.FinishUpgradeTime.HasValue == false)
            {
                throw new InvalidOperationException("Fortification is not in progress");
            }

            var taken = fort.FinishUpgradeTime.Value - fort.StartUpgradeTime.Value;
            var resolved = (fort.StartUpgradeTime != null
               ? (GameData.NormalizationTime - fort.StartUpgradeTime.Value)
               : (TimeSpan?)null).Value;
            var progress = resolved.TotalSeconds / taken.TotalSeconds;

            return progress > 0 && progress <= MaxProgress ? progress : 0;
        }

        public TimeSpan GetFortificationUpgradeLeftTime(Location loc, TowerFortificationTypeId fortificationTypeId)
        {
            return GetFortificationUpgradeLeftTime(GetFortification(loc, fortificationTypeId));
        }

        /// <summary>
        /// Not clamped: the result is negative once the finish time has passed, unlike
        /// GetTowerUpgradeLeftTime.
        /// </summary>
        public TimeSpan GetFortificationUpgradeLeftTime(TowerFortification fort)
        {
            if (fort is null)
            {
                throw new ArgumentNullException("fort");
            }

            if (fort.StartUpgradeTime.HasValue == false
                || fort.FinishUpgradeTime.HasValue == false)
            {
                throw new InvalidOperationException("Fortification is not in progress");
            }

            return fort.FinishUpgradeTime.Value - GameData.NormalizationTime;
        }

        /// <summary>
        /// Converts the money already put into the next fortification level into a count of
        /// sendings out of the configured total. Example: 300 of a price of 1000 with 5 sendings
        /// gives (int)(0.3 × 5) = 1. A fortification at max level reports the full count, and a
        /// type the tower lacks reports 0.
        /// </summary>
        public int GetFortificationResourcesSendings(Location loc, TowerFortificationTypeId fortificationTypeId)
        {
            var towerData = loc.GameData.TowerData;

            if (towerData is null)
            {
                throw new ArgumentNullException("loc");
            }

            var fortification = towerData.FortificationData.Fortifications.FirstOrDefault(f => f.TypeId == fortificationTypeId);
            var staticData = StaticData.Current.TowerData;
            var sendingsCount = AppModel.Settings.Features.Towers.FortificationUpdateSendingsCount;
            var currentFortLevel = fortification == null ? 0 : fortification.Level;
            var isMax = fortification != null && fortification.IsMaxLevel();

            // The price of the next level is looked up only below max level, because a max-level
            // fortification has no next level and the fully-sent branch below does not need one.
            var levelInfo = !isMax ? staticData.GetFortificationLevelInfo(fortificationTypeId, currentFortLevel + 1) : null;

            return fortification == null
                ? 0
                : (!isMax ? (int)(fortification.Resources.Money / levelInfo.Price.Money * sendingsCount) : sendingsCount);
        }

        /// <summary>
        /// Uses the single-fortification check for each entry, so the same both-times-set and
        /// finish-after-NormalizationTime rule applies.
        /// </summary>
        public bool IsAnyFortificationInProgress(Location tower)
        {
            if (tower is null || tower.GameData is null || tower.GameData.TowerData is null)
            {
                throw new ArgumentNullException("tower");
            }

            return tower.GameData.TowerData.FortificationData.Fortifications.Any(IsForticationInProgress);
        }

        #endregion
    }
}
