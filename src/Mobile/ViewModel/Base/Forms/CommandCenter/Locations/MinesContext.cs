/*
 * Lists occupied resource mines that are not dynamic mines, refreshing on location changes and
 * unit state changes. Refresh collects occupied location ids absent from the cache, drops those
 * requested within the last 30 seconds, requests the rest and marks the context dirty when the
 * request succeeds. Request times live in a static dictionary shared by every instance. Subclasses
 * can change which locations are kept by overriding Filter and how the list is filled by
 * overriding SetLocations; each item then gets the id of the unit occupying its location.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.CommandCenter.Locations
{
    public class MinesContext : Assets.Core.ViewModel.Common.Contextes.RefreshableContext
    {
        public readonly ContextList<LocationItemContext> Locations = new ContextList<LocationItemContext>();

        public readonly BoolProperty IsEmpty = new BoolProperty();
        public readonly BoolProperty IsLoading = new BoolProperty();

        private static readonly TimeSpan UpdateTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Server time of the last request per location id; it is static, so a request made by one
        /// instance throttles requests from all others.
        /// </summary>
        private static Dictionary<long, DateTime> _lastUpdateByLocationId;

        protected override void Subscribe(Assets.Core.Model.Gameplay.UserReadGuard user)
        {
            Subscriber.Enable(user.Locations.LocationsChanged);
            Subscriber.Enable<Unit>(user.Units.OnUnitStateChanged);
        }

        /// <summary>
        /// This method displays mines your units are on
        /// </summary>
        protected override void Refresh(Assets.Core.Model.Gameplay.UserReadGuard user)
        {
            var isLoading = false;
            var occupiedLocations = user.Units.FindInOccupatedLocationUnits();
            var locations = user.Locations.CachedLocations;
            List<long> unknownLocationIds = locations != null
                ? occupiedLocations.Keys.Where(ownedLocation => locations.Find(l => l.Id == ownedLocation) == null).ToList()
                : occupiedLocations.Keys.ToList();

            // Must run before the request so that ids fetched recently are not asked for again.
            ValidateUnknownLocations(unknownLocationIds);

            if (unknownLocationIds != null && unknownLocationIds.Count > 0)
            {
                new GetOwnLocationsCmd(unknownLocationIds).IfOk(cmd => MarkAsDirty()).Execute();
                
                if (_lastUpdateByLocationId == null)
                    _lastUpdateByLocationId = new Dictionary<long, DateTime>();
                foreach (var locationId in unknownLocationIds)
                {
                    _lastUpdateByLocationId[locationId] = AppModel.ServerTime.UtcNow;
                }

                isLoading = true;
            }

            SetLocations(user, occupiedLocations);

            // Every item came from an occupied location, so the lookup by its id finds a unit.
            foreach (var location in Locations)
            {
                location.SetUnitIdToOpen(occupiedLocations[location.LocationRef.Get(user).Id].UnitId);
            }

            IsLoading.Set(Locations.Count == 0 && isLoading);
            IsEmpty.Set(Locations.Count == 0 && !isLoading);
        }

        protected virtual void SetLocations(UserReadGuard user, Dictionary<long, Unit> occupiedLocations)
        {
            Locations.GetSetter(GetLocations(user, occupiedLocations)).Set<LocationItemContext>(user);
        }

        /// <summary>
        /// Keeps locations with mine data and no dynamic mine data, so dynamic mines are left out
        /// of this list.
        /// </summary>
        protected virtual bool Filter(Location location)
        {
            return location.GameData.MineData != null && location.GameData.MineData.DynamicMineData == null;
        }

        protected virtual IEnumerable<Location> GetSortedLocations(UserReadGuard user, Dictionary<long, Unit> occupiedLocations)
        {
            return GetLocations(user, occupiedLocations).OrderBy(location => location.Id);
        }

        protected IEnumerable<Location> GetLocations(UserReadGuard user, IDictionary<long, Unit> occupiedLocations)
        {
            return user.Locations.CachedLocations
                .Where(l => occupiedLocations.ContainsKey(l.Id) && Filter(l));
        }

        private void ValidateUnknownLocations(List<long> unknownLocationIds)
        {
            if (unknownLocationIds == null || unknownLocationIds.Count == 0) {
                return;
            }

            if (_lastUpdateByLocationId == null || _lastUpdateByLocationId.Count == 0) {
                return;
            }

            // Holds indices into unknownLocationIds in ascending order.
            var forRemove = new List<int>();
            for (var i = 0; i < unknownLocationIds.Count; i++)
            {
                var locationId = unknownLocationIds[i];
                if (!_lastUpdateByLocationId.ContainsKey(locationId)) {
                    continue;
                }

                // An id requested less than 30 seconds ago is dropped: requested at T, a refresh
                // at T+10s sees T+30s later than now and removes it; at T+31s it stays and is
                // requested again.
                if (_lastUpdateByLocationId[locationId].Add(UpdateTimeout) > AppModel.ServerTime.UtcNow) {
                    forRemove.Add(i);
                }
            }

            if (forRemove.Count == 0) {
                return;
            }

            // Removes from the highest index down so earlier removals do not shift the indices
            // still to be removed.
            for (var i = forRemove.Count - 1; i >= 0; i--) {
                unknownLocationIds.RemoveAt(forRemove[i]);
            }
        }
    }
}
