/*
 * Keeps the user's cached map locations and radar results in sync with server data, and keeps the
 * shared location and user notes up to date as it goes. UpdateLocations merges a batch into
 * CachedLocations by Id: unknown locations are appended and known ones are updated in place. It
 * refreshes each location's note, then signals LocationsChanged once for the whole batch.
 * UpdateRadarLocations always refreshes notes, but records radar level, ids and timestamp only for
 * fresh server output. GetOrAddTowerFortification lazily builds a tower's fortification data and
 * returns one entry per fortification type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Locations.Mines;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Locations.Towers;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.SectorScene;
namespace Assets.Core.Model.Gameplay.Locations {
    public class LocationWrapper : LocationWrapperReadOnly {
        public LocationWrapper(User user, SectorWrapper sector) : base(user, sector) {}
        public void UpdateLocations(List <Location> locations) {
            foreach (var location in locations) {
                // Linear search by Id, so each incoming location costs a scan of the cache; -1
                // means it is not cached yet.
                var index = CachedLocations.FindIndex(l => l.Id == location.Id);
                if (index == -1) {
                    CachedLocations.Add(location);
                }
                else {
                    // An existing entry is updated through its own Update with the current edit
                    // guard rather than replaced, so the cached object instance stays the same.
                    CachedLocations[index].Update(UserEditGuard.Current, location);
                }
                AppModel.LocationNotes.Update(location);
            }
            // Raised once after the loop, even for an empty batch.
            LocationsChanged.Enqueue();
        }
        public void UpdateRadarLocations(int radarLevel, MapOutput mapOutput, bool fromCache) {
            AppModel.LocationNotes.Update(mapOutput.LocationNotes);
            AppModel.UserNotes.Update(mapOutput.UserNotes);
            // Cached output still refreshes notes and raises RadarLocationLoaded, but leaves
            // level, ids and timestamp describing the last real server fetch.
            if (!fromCache) {
                CachedRadarLevel = radarLevel;
                CachedRadarLocationsIds = mapOutput.LocationNotes.Select(l => l.Id).ToList();
                RadarLocationsLastUpdate = AppModel.ServerTime.UtcNow;
            }
            RadarLocationLoaded.Enqueue();
        }
        /// <summary>
        /// Mutates the location's tower data in place: if no fortification of typeId exists, a new
        /// one is appended and returned, so repeated calls for the same type return the same
        /// object.
        /// </summary>
        public TowerFortification GetOrAddTowerFortification(Location location, TowerFortificationTypeId typeId) {
            var fortificationData = GetFortificationData(location);
            TowerFortification fortification;
            var index = fortificationData.Fortifications.FindIndex(f => f.TypeId == typeId);
            if (index < 0) {
                fortification = new TowerFortification(typeId);
                fortificationData.Fortifications.Add(fortification);
            }
            else {
                fortification = fortificationData.Fortifications[index];
            }
            return fortification;
        }
        TowerFortificationData GetFortificationData(Location location) {
            var towerData = location.GameData.TowerData;
            // Only locations with TowerData can hold fortifications; any other location throws
            // here.
            if (towerData == null) throw new Exception("Fortifications may be only on the Towers");
            // Created on first use with an empty list so callers can add to it immediately.
            if (towerData.FortificationData == null) {
                towerData.FortificationData = new TowerFortificationData {
                    Fortifications = new List <TowerFortification> ()
                };
            }
            return towerData.FortificationData;
        }
    }
}
