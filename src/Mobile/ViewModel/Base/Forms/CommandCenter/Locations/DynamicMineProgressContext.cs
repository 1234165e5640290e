/*
 * Shows the timing and the fill level of one dynamic mine. On refresh it sets how long collection
 * can still run and how long until the mine's stop time (free-from time plus the configured delay
 * hours). The progress bar compares collected resources with the smaller of capacity and the
 * mine's total. Collection is never offered from this context.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.CommandCenter.Locations
{
    using System;
    using Core.Model;
    using Core.Model.Gameplay;
    using Core.Model.Gameplay.Common;
    using Core.Model.Gameplay.Locations;
    using Core.Model.Gameplay.Locations.Mines;
    using Core.ViewModel.Common.Contextes.Core;

    public class DynamicMineProgressContext : LocationProgressBaseContext
    {
        /// <summary>
        /// Once computed, this is returned as-is on later calls without reading the location again.
        /// </summary>
        private DateTime? _stopTime;
        public readonly IntProperty Capacity = new IntProperty();
        public readonly IntProperty CollectedResources = new IntProperty();

        /// <summary>
        /// Example: a free-from time of 10:00 and a 6-hour delay give 16:00. A null free-from time
        /// leaves the cache empty, so the next call tries again.
        /// </summary>
        private DateTime? GetStopTimeValue(Location location)
        {
            if (_stopTime != null)
                return _stopTime;

            if (location == null)
                return null;

            var time = location.GameData.MineData.DynamicMineData.FreeFrom;
            if (time != null)
            {
                _stopTime = ((DateTime)time).AddHours(AppModel.Settings.Features.DynamicMines.GetMiningDelayHours());
            }
            return _stopTime;
        }
        
        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            Update(user);
            
            // Update always runs, but the time fields are set only for a live location.
            if (LocationRef.IsNull)
                return;

            bool isUnderAttack;
            Resources resources;
            var location = LocationRef.Get(user);
            var stopTime = user.Locations.GetDynamicMineCollectionStopTime(location, out resources, out isUnderAttack);

            // A missing collection stop time passes null to ValidateTime instead of a span.
            MaxCollectionTime.Set(ValidateTime((stopTime != null) ? (TimeSpan?)(stopTime.Value - AppModel.ServerTime.UtcNow) : null));
            // Without a stop time, default(DateTime) is used, which gives a large negative span.
            StopTime.Set(ValidateTime((GetStopTimeValue(location) ?? default(DateTime)) - AppModel.ServerTime.UtcNow));
        }

        protected override void GetProgressParameters(UserReadGuard user, out double collectedResources, out double limitResources, out float progressValue)
        {
            var location = LocationRef.Get(user);
            // Capacity is truncated to an int before the comparison and display.
            var capacity = (int)(location != null ? user.Locations.GetDynamicMineMaxCollectedCapacity(location) : 0);
            collectedResources = location != null ? user.Locations.GetDynamicMineCollectedResources(location) : 0;
            // Example: capacity 800, total 1000 and 200 collected give a limit of 800 and progress
            // 0.25. With no location, collected is 0 and the limit is 1, so progress is 0.
            limitResources = location != null ? Math.Min(capacity, location.GameData.MineData.ResourceTotal) : 1;
            progressValue = (float)(collectedResources / limitResources);
            Capacity.Set(capacity);
            CollectedResources.Set((int)collectedResources);
        }

        protected override bool IsAvailableToCollect(UserReadGuard user)
        {
            // Always reports that nothing can be collected here.
            return false;
        }
    }
}
