/*
 * Note store for occupied users that turns a note's level and its time since last visit into
 * hourly resource amounts.
 */
using System;
using Assets.Core.Model.Gameplay.Misc;

namespace Assets.Core.Model.Gameplay.Occupation
{
    public class OccupiedUserNoteManager : NoteManager<long, OccupiedUserNote>
    {
        public double GetRobberyValue(OccupiedUserNote occupiedUserNote)
        {
            if (occupiedUserNote.LastVisitDate == null)
            {
                return 0;
            }

            var factor = GetCollectingFactor(occupiedUserNote.LastVisitDate.Value);
            // Floors the amount to a whole number; a note with no visit date yields 0.
            return Math.Floor(GetCollectingResourcesPerHour(occupiedUserNote.Level, factor));
        }

        public double GetCollectingResourcesPerHour(int level, double factor)
        {
            var maximumCollectedResourcesPerHour =
                Math.Min(AppModel.Settings.Features.Occupation.MaximumCollectedResourcesPerHour, 100 + level*5);
            return maximumCollectedResourcesPerHour*factor;
        }

        public double GetCollectingFactor(DateTime lastVisitTime)
        {
            // Uses server time rather than device time, so the offline span follows the server
            // clock.
            var nowDateTime = AppModel.ServerTime.UtcNow;
            var offlineTimeInDays = (nowDateTime - lastVisitTime).TotalDays;
            // Below 3 days offline the full rate applies. From 3 days the factor drops 0.25 per
            // day past 2: 3 days gives 0.75, 4 gives 0.5, and 5 or more stays at 0.25.
            return offlineTimeInDays < 3
                ? 1d
                : 1 - 0.25*Math.Min(3, (offlineTimeInDays - 2));
        }
    }
}
