/*
 * Narrows the mines list to dynamic mines and builds each row as a DynamicMineContext. The rows
 * are ordered by when collection stops, earliest first.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.CommandCenter.Locations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Core.Model.Gameplay;
    using Core.Model.Gameplay.Common;
    using Core.Model.Gameplay.Locations;
    using Core.Model.Gameplay.Units;
    using Core.ViewModel.Common.Contextes.Core;

    public class DynamicMinesContext : MinesContext
    {
        protected override void SetLocations(UserReadGuard user, Dictionary<long, Unit> occupiedLocations)
        {
            Locations.GetSetter(GetSortedLocations(user, occupiedLocations)).Set<DynamicMineContext>(user);
        }

        protected override IEnumerable<Location> GetSortedLocations(UserReadGuard user, Dictionary<long, Unit> occupiedLocations)
        {
            // OrderBy is stable, so mines with equal keys keep the order GetLocations produced.
            return GetLocations(user, occupiedLocations).OrderBy(location => OrderByTime(user, location));
        }

        /// <summary>
        /// Returns 0 for null, non-dynamic or timeless mines, which sorts them ahead of every mine
        /// with a stop time.
        /// </summary>
        private static long OrderByTime(UserReadGuard user, Location location)
        {
            if (location == null || !location.IsDinamicMine)
                return 0;

            Resources resources;
            bool isUnderAttack;
            var time = user.Locations.GetDynamicMineCollectionStopTime(location, out resources, out isUnderAttack);
            return time == null ? 0 : ((DateTime)time).Ticks;
        }

        protected override bool Filter(Location location)
        {
            // A location passes only if it has both mine data and dynamic mine data.
            return location.GameData.MineData != null && location.GameData.MineData.DynamicMineData != null;
        }
    }
}
