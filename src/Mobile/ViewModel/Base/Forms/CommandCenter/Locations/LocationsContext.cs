/*
 * Builds the list of mines that the user's units currently occupy. Refresh finds occupied location
 * ids missing from the cached locations, requests them from the server and marks the context dirty
 * on success so Refresh runs again with a fuller cache. Meanwhile it lists only cached, occupied
 * locations that have mine data, ordered by id, and sets the loading and empty flags from that
 * list.
 */
using System.Linq;

using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.CommandCenter.Locations
{
    public class LocationsContext : Assets.Core.ViewModel.Common.Contextes.RefreshableContext
    {
        public readonly Collection<LocationItemContext> LocationsList = new Collection<LocationItemContext>();

        public readonly BoolProperty IsEmpty = new BoolProperty();
        public readonly BoolProperty IsLoading = new BoolProperty();

        protected override void Subscribe(Assets.Core.Model.Gameplay.UserReadGuard user)
        {
            Subscriber.Enable(user.Locations.LocationsChanged);
        }

        /// <summary>
        /// This method displays mines your units are on
        /// </summary>
        protected override void Refresh(Assets.Core.Model.Gameplay.UserReadGuard user)
        {
            var isLoading = false;
            var occupiedLocations = user.Units.FindInOccupatedLocationUnits();
            var locations = user.Locations.CachedLocations;
            // When the cache is null every occupied id counts as unknown; otherwise only the ids
            // with no cached location of that id.
            var unknownLocationIds = locations != null
                ? occupiedLocations.Keys.Where(ownedLocation => locations.Find(l => l.Id == ownedLocation) == null).ToList()
                : occupiedLocations.Keys.ToList();

            if (unknownLocationIds != null && unknownLocationIds.Count > 0)
            {
                new Assets.Core.Model.Gameplay.Locations.GetOwnLocationsCmd(unknownLocationIds).IfOk(cmd => this.MarkAsDirty()).Execute();
                isLoading = true;
            }

            LocationsList.Set(user.Locations.CachedLocations
                .Where(l => occupiedLocations.ContainsKey(l.Id) && l.GameData.MineData != null)
                .OrderBy(location => location.Id)
                .Select(location => ContextUtils.Make<LocationItemContext, Assets.Core.Model.Gameplay.Locations.Location>(user, location).SetUnitIdToOpen(occupiedLocations[location.Id].UnitId)));

            // Loading shows only while the list is still empty; once any item exists, a pending
            // request no longer shows the loading state.
            IsLoading.Set(LocationsList.Count == 0 && isLoading);
            IsEmpty.Set(LocationsList.Count == 0 && !isLoading);
        }
    }
}
