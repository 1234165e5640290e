using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Alliances.Cities;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Static;

namespace Assets.Core.Model.Gameplay.Locations.Notes
{
    /// <summary>
    /// Location notes keyed by location id. Mutating methods change a note while holding the lock
    /// on Notes, then call PostUpdate for that id.
    /// </summary>
    public class LocationNoteManager : NoteManager<long, LocationNote>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void RemoveDynamicMineOccupant(long id, DateTime freeFrom)
        {
            lock (Notes)
            {
                var note = Notes[id];
                // Ids that are missing or point at non-dynamic mines are only logged. Nothing is
                // changed and PostUpdate is not called.
                if (note == null || !note.IsDynamicMine)
                {
                    Log.WarnFormat("Location note does not finded [id: {0}]", id);
                    return;
                }

                note.OccupantUserId = null;
                // The inactivity timeout counts from FreeFrom. GetMineStopTime and ValidateMine
                // add GetFreeMineInactivityTimeoutHours to it.
                note.MineInfo.FreeFrom = freeFrom;

                PostUpdate(id);
            }
        }

        public void FinalizeLocation(long id)
        {
            lock (Notes)
            {
                var note = Notes[id];
                if (note == null)
                {
                    Log.WarnFormat("Location note does not finded [id: {0}]", id);
                    return;
                }

                note.OccupantUserId = null;
                note.Finalized = true;
                if (note.IsDynamicMine)
                {
                    // Set to zero, not null: a null Resources would make IsDynamic false. Zero
                    // makes ValidateMine hide the mine from both map and radar.
                    note.MineInfo.Resources = 0;
                }

                PostUpdate(id);
            }
        }

        /// <summary>
        /// Returns true if any of the listed cities is protected. Null or empty input gives false.
        /// </summary>
        public bool IsAllianceCitiesUnderNoviceProtection(params long[] ids)
        {
            if (ids == null || ids.Length == 0)
            {
                return false;
            }

            foreach (var cityId in ids)
            {
                var cityNote = AppModel.LocationNotes[cityId];
                if (IsAllianceCityUnderNoviceProtection(cityNote))
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsAllianceCityUnderNoviceProtection(LocationNote note)
        {
            if (note == null || !note.IsCity || StaticData.Current.AllianceCityData == null)
            {
                return false;
            }

            // The period includes its end. With a 72 hour period, a city created 72.0 hours ago is
            // still protected. When alliance cities are disabled this is always false.
            return AppModel.Settings.Features.AllianceCitiesEnabled &&
                (AppModel.ServerTime.UtcNow - note.CityInfo.TimeCreated).TotalHours <= StaticData.Current.AllianceCityData.AllianceCityProtectionPeriodHours;
        }

        public bool IsAllianceCityInDowngradeBlockingPeriod(LocationNote note)
        {
            if (note == null || !note.IsCity || !note.CityInfo.LastDowngradeTime.HasValue || StaticData.Current.AllianceCityData == null)
            {
                return false;
            }

            // A city that has never been downgraded is never blocked. The boundary hour counts as
            // blocked.
            return (AppModel.ServerTime.UtcNow - note.CityInfo.LastDowngradeTime.Value).TotalHours <= StaticData.Current.AllianceCityData.DowngradeBlockingPeriodHours;
        }

        /// <summary>
        /// Unknown ids are logged and skipped. The remaining ids are still updated, all under one
        /// lock.
        /// </summary>
        public void UpdateAllianceOwner(IEnumerable<long> ids, long allianceId)
        {
            lock (Notes)
            {
                foreach (var locationId in ids)
                {
                    var note = this[locationId];
                    if (note == null)
                    {
                        Log.WarnFormat("Tower note does not finded [id: {0}]", locationId);
                        continue;
                    }

                    note.OccupantAllianceId = allianceId;
                    PostUpdate(locationId);
                }
            }
        }

        public void UpdateLastDowngradeTime(long id, DateTime downgradeTime)
        {
            Update(id, note =>
            {
                // Non-city notes are left unchanged.
                if (!note.IsCity)
                {
                    return;
                }
                note.CityInfo.LastDowngradeTime = downgradeTime;
            });
        }

        public void UpdateMapPos(long id, MapPos pos)
        {
            Update(id, note =>
            {
                if (note == null)
                {
                    return;
                }

                note.MapPos = pos;
            });
        }

        public void UpdateCityLevel(long id, int level)
        {
            Update(id, note =>
            {
                if (note == null || !note.IsCity)
                {
                    return;
                }

                note.CityInfo.Level = level;
            });
        }

        public void Update(Location location)
        {
            lock (Notes)
            {
                var note = this[location.Id];
                if (note == null)
                {
                    return;
                }
                note.Update(location);
                PostUpdate(location.Id);
            }
        }

        /// <summary>
        /// Throws for notes without mine data. A dynamic mine with no FreeFrom gets
        /// default(DateTime), which is DateTime.MinValue, so it counts as already stopped. A static
        /// mine found at T with TimeToLiveDays 2.5 stops at T plus 60 hours.
        /// </summary>
        private static DateTime GetMineStopTime(LocationNote location)
        {
            if (location.MineInfo == null)
            {
                throw new ArgumentException("location is not Mine");
            }

            if (location.IsDynamicMine)
            {
                return location.MineInfo.FreeFrom != null
                    ? location.MineInfo.FreeFrom.Value.AddHours(AppModel.Settings.Features.DynamicMines.GetFreeMineInactivityTimeoutHours())
                    : default(DateTime);
            }
            else
            {
                return location.MineInfo.TimeFound + TimeSpan.FromDays(location.MineInfo.TimeToLiveDays);
            }
        }

        /// <summary>
        /// Returns null, not an empty dictionary, for null or empty input. Ids with no note still
        /// get an entry, because GetMineById returns a placeholder.
        /// </summary>
        public Dictionary<int, List<long>> GetLocationIdsBySegment(ICollection<long> ids)
        {
            if (ids == null || ids.Count == 0)
            {
                return null;
            }

            var res = new Dictionary<int, List<long>>();
            foreach (var locationId in ids)
            {
                var locationNote = GetMineById(locationId);
                var segmentId = locationNote.SegmentId;
                List<long> segmentLocationIds;
                if (!res.TryGetValue(segmentId, out segmentLocationIds))
                {
                    res.Add(segmentId, segmentLocationIds = new List<long>());
                }
                segmentLocationIds.Add(locationId);
            }

            return res;
        }

        /// <summary>
        /// Never returns null. An unknown id gets an unnamed placeholder note, and a note with no
        /// tower, mine or city data gets mine data with TypeId -1. Callers can therefore read
        /// MineInfo without a null check.
        /// </summary>
        public LocationNote GetMineById(long locationId)
        {
            LocationNote note;
            lock (Notes)
            {
                Notes.TryGetValue(locationId, out note);
            }

            if (note == null)
            {
                note = new LocationNote
                {
                    Id = locationId,
                    Name = string.Empty
                };
            }

            if (note.TowerInfo == null && note.MineInfo == null && note.CityInfo == null)
            {
                note.MineInfo = new LocationNoteMineData
                {
                    TypeId = -1
                };
            }

            return note;
        }

        public List<LocationNote> GetByIds(IEnumerable<long> locationIds)
        {
            if (locationIds == null)
            {
                return null;
            }
            lock (Notes)
            {
                // The result follows store order, not the order of locationIds. Ids with no note
                // are dropped.
                return this.Notes.Values.Where(note => locationIds.Contains(note.Id)).ToList();
            }
        }

        public List<LocationNote> GetByMapRect(MapRect rect)
        {
            var res = new List<LocationNote>();
            DateTime time;
            int level;
            // Time and level are read once, before Notes is locked, and used for every note in the
            // scan.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                time = user.Normalization.Time;
                level = user.Experience.Level;
            }
            lock (Notes)
            {
                foreach (var note in this.Notes.Values)
                {
                    // Mines failing the map filter are hidden, and so are finalized cities and
                    // notes without a position. The rectangle bounds include their edges.
                    if (note.IsMine && !ValidateMapMine(note, time, level))
                    {
                        continue;
                    }
                    if (note.IsCity && note.Finalized)
                        continue;
                    var pos = note.MapPos;
                    if (pos != null && rect.X1 <= pos.X && pos.X <= rect.X2 && rect.Y1 <= pos.Y && pos.Y <= rect.Y2)
                    {
                        res.Add(note);
                    }
                }
            }
            return res;
        }

        public List<LocationNote> GetAvailableMines()
        {
            DateTime time;
            int level;
            long[] cachedRadarLocationsIds = null;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                time = user.Normalization.Time;
                level = user.Experience.Level;
                if (user.Locations.CachedRadarLocationsIds != null)
                {
                    // Copied while the user is still open. With no cached radar ids the result is
                    // an empty list.
                    cachedRadarLocationsIds = user.Locations.CachedRadarLocationsIds.ToArray();
                }
            }

            var res = new List<LocationNote>();
            if (cachedRadarLocationsIds == null)
            {
                return res;
            }

            lock (Notes)
            {
                foreach (var locationId in cachedRadarLocationsIds)
                {
                    var note = this[locationId];
                    if (note == null)
                    {
                        continue;
                    }
                    // Radar mines always pass the level checks, even when ShowAllMines is on.
                    if (!note.IsMine || !ValidateRadarMine(note, time, level))
                    {
                        continue;
                    }

                    res.Add(note);
                }
            }

            return res;
        }

        private static bool ValidateMapMine(LocationNote note, DateTime now, int level)
        {
            return ValidateMine(note, now, level, false);
        }

        private static bool ValidateRadarMine(LocationNote note, DateTime now, int level)
        {
            return ValidateMine(note, now, level, true);
        }

        /// <summary>
        /// Expired or depleted mines are always rejected, even with ShowAllMines. The level range
        /// is skipped only for map queries with ShowAllMines on. A user above the maximal level
        /// still sees a mine they occupy. Example: maximal level 10 and user level 12 means the
        /// mine is hidden unless this user occupies it.
        /// </summary>
        private static bool ValidateMine(LocationNote note, DateTime now, int level, bool useLevel)
        {
            var isDynamic = note.IsDynamicMine;

            if (isDynamic)
            {
                var dynamicMinesTimeoutHours = AppModel.Settings.Features.DynamicMines.GetFreeMineInactivityTimeoutHours();

                // Exact zero, as written by FinalizeLocation. A null Resources is not counted as
                // zero.
                bool isOutOfResources = note.MineInfo.Resources == 0;
                // A dynamic mine with no FreeFrom never times out here. At exactly FreeFrom plus
                // the timeout it is already inactive.
                bool isInactive = note.MineInfo.FreeFrom.HasValue && note.MineInfo.FreeFrom.Value.AddHours(dynamicMinesTimeoutHours) <= now;

                if (isOutOfResources || isInactive)
                {
                    return false;
                }
            }
            else
            {
                // A static mine stops at its stop time itself, not one tick after it.
                if (now >= GetMineStopTime(note))
                {
                    return false;
                }
            }

            if (AppModel.Settings.Features.ShowAllMines && !useLevel)
                return true;

            if (note.MineInfo.AttackersMinimalLevel != null
                && note.MineInfo.AttackersMinimalLevel.Value > level)
            {
                return false;
            }

            if (note.MineInfo.AttackersMaximalLevel != null
                && note.MineInfo.AttackersMaximalLevel.Value < level
                && !(note.OccupantUserId != null && note.OccupantUserId.Value == AppModel.UserId))
            {
                return false;
            }

            return true;
        }

        public List<LocationNote> GetTowersByMapRect(MapRect rect)
        {
            return Get(note => note.IsTower && AppModel.Map.IsInRect(note.MapPos, rect));
        }

        public List<LocationNote> GetCitiesByMapRect(MapRect rect)
        {
            return Get(note => note.IsCity && !note.Finalized && AppModel.Map.IsInRect(note.MapPos, rect));
        }

        public double GetMineResourcePerHour(LocationNote locationNote)
        {
            // Spreads ResourceTotal evenly over the mine's lifetime: 4800 over 2 days gives 100
            // per hour. TimeToLiveDays of zero gives infinity, because this is double division.
            return locationNote.MineInfo.ResourceTotal / locationNote.MineInfo.TimeToLiveDays / 24;
        }

        public TimeSpan? GetLeftMineStopTime(LocationNote locationNote)
        {
            // Null only for a dynamic mine with no FreeFrom. The span is negative once the stop
            // time has passed.
            if (locationNote.IsDynamicMine && locationNote.MineInfo.FreeFrom == null)
            {
                return null;
            }

            return GetMineStopTime(locationNote) - AppModel.ServerTime.UtcNow;
        }

        /// <summary>
        /// Remaining resources are hours left multiplied by the hourly rate: 6 hours left at 100
        /// per hour gives 600. Stopped mines give 0, including dynamic mines with no FreeFrom.
        /// </summary>
        public double GetMineRemainingResources(LocationNote location)
        {
            var now = AppModel.ServerTime.UtcNow;
            var stopTime = GetMineStopTime(location);
            if (stopTime <= now)
            {
                return 0;
            }

            var leftHours = (stopTime - now).TotalHours;
            var resourcePerHour = GetMineResourcePerHour(location);
            return leftHours * resourcePerHour;
        }

        /// <summary>
        /// Fails on any note at exactly (x, y), and on any city within blockSize on both axes.
        /// blockSize 3 at (10, 10) searches from (7, 7) to (13, 13).
        /// </summary>
        public bool ValidateCityPos(int x, int y)
        {
            if (!AppModel.Settings.Features.AllianceCitiesEnabled)
            {
                return false;
            }

            var blockSize = StaticData.Current.AllianceCityData.CityBlockSize;

            var searchArea = new MapRect(x - blockSize, y - blockSize, x + blockSize, y + blockSize);

            lock (Notes)
            {
                foreach (var kvp in Notes)
                {
                    var note = kvp.Value;
                    if (note == null || note.MapPos == null)
                    {
                        continue;
                    }

                    if (note.MapPos.X == x && note.MapPos.Y == y)
                    {
                        return false;
                    }

                    if (note.IsCity && searchArea.IsInside(note.MapPos))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false only for a clash with a city. Other notes under the city footprint are
        /// appended to result, which is never cleared. Duplicates are skipped. On an early false,
        /// result may be partly filled.
        /// </summary>
        public bool ValidateCityPosV2(MapPosStruct pos, List<MapPosStruct> result)
        {
            if (!AppModel.Settings.Features.AllianceCitiesEnabled)
            {
                return false;
            }

            var blockSize = StaticData.Current.AllianceCityData.CityBlockSize;
            var citySize = StaticData.Current.AllianceCityData.CitySize;
            var areaSize = blockSize + citySize;
            var minPos = pos.GetMinCityPos();
            // MapRectStruct takes (X1, X2, Y1, Y2), unlike MapRect. With blockSize 2, citySize 3
            // and minPos (10, 10), the search area spans 8..14 and the footprint spans 10..12 on
            // each axis.
            var searchArea = new MapRectStruct(minPos.X - blockSize, minPos.X + areaSize - 1, minPos.Y - blockSize, minPos.Y + areaSize - 1);
            var city = new MapRectStruct(minPos.X, minPos.X + citySize - 1, minPos.Y, minPos.Y + citySize - 1);

            long? userCityId = null;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (user.Alliance.City.HasAllianceCity)
                {
                    userCityId = user.Alliance.City.Id;
                }
            }

            lock (Notes)
            {
                foreach (var kvp in Notes)
                {
                    var note = kvp.Value;
                    if (note == null || note.MapPos == null)
                    {
                        continue;
                    }

                    var notePos = new MapPosStruct(note.MapPos.X, note.MapPos.Y);

                    if (note.IsCity)
                    {
                        // The exact-position check runs before the own-city skip, so a request for
                        // the user's own city position still fails.
                        if (pos == notePos)
                        {
                            return false;
                        }

                        // When the user has no city, userCityId is null and the lifted comparison
                        // is always false.
                        if (userCityId == note.Id)
                        {
                            // Skip user city from intersection calculations
                            continue;
                        }

                        var cityMinPos = notePos.GetMinCityPos();
                        var cityRect = new MapRectStruct(cityMinPos.X - blockSize, cityMinPos.X + areaSize - 1, cityMinPos.Y - blockSize, cityMinPos.Y + areaSize - 1);
                        if (searchArea.Intersects(cityRect))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if ((minPos == notePos || city.Contains(notePos)) && !result.Contains(notePos))
                        {
                            result.Add(notePos);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Adds to result every city tile inside the 3×3 sector at pos, plus any non-city note
        /// exactly at pos. It does nothing when sector teleportation V2 is off, and result is not
        /// cleared.
        /// </summary>
        public void ValidateSectorPosV2(MapPosStruct pos, List<MapPosStruct> result)
        {
            if (!AppModel.Settings.Features.SectorTeleportationV2.Enabled)
            {
                return;
            }

            var allowedSectorSize = StaticData.Current.AllianceCityData.CitySize;

            lock (Notes)
            {
                foreach (var kvp in Notes)
                {
                    var note = kvp.Value;
                    if (note == null || note.MapPos == null)
                    {
                        continue;
                    }

                    var notePos = new MapPosStruct(note.MapPos.X, note.MapPos.Y);

                    if (note.IsCity)
                    {
                        var cityMinPos = notePos.GetMinCityPos();
                        // Uses the alliance city footprint size for every city, regardless of the
                        // sector feature.
                        var cityRect = new MapRectStruct(cityMinPos.X, cityMinPos.X + allowedSectorSize - 1, cityMinPos.Y, cityMinPos.Y + allowedSectorSize - 1);
                        var sectorMinPos = pos.GetMinSectorPos();
                        var sectorRect = new MapRectStruct(sectorMinPos.X, sectorMinPos.X + 3 - 1, sectorMinPos.Y, sectorMinPos.Y + 3 - 1);
                        if (cityRect.Intersects(sectorRect))
                        {
                            for (var x = cityRect.X1; x <= cityRect.X2; x++)
                            {
                                for (var y = cityRect.Y1; y <= cityRect.Y2; y++)
                                {
                                    var tilePos = new MapPosStruct(x, y);
                                    // Only tiles inside both the city and the sector rectangle are
                                    // added, each once.
                                    if (sectorRect.Contains(tilePos) && !result.Contains(tilePos))
                                    {
                                        result.Add(tilePos);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (pos == notePos && !result.Contains(notePos))
                        {
                            result.Add(notePos);
                        }
                    }
                }
            }
        }
    }
}
