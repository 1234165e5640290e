/*
 * Works through the alliance city's technology level history one entry at a time during
 * normalization. Each call finds the earliest entry that is newer than the last processed date and
 * not later than the given time, and returns an event that moves the processed date up to that
 * entry's date. It returns null when alliance cities are off, the history is empty, or nothing is
 * due yet.
 */
using System;
using System.Linq;
using Assets.Core.Model.Common.Logging;
using Assets.Core.Model.Gameplay.Normalization;

namespace Assets.Core.Model.Gameplay.Alliances.Cities
{
    public class AllianceCityNormalizable : INormalizable
    {
        public AllianceCityNormalizable()
        {
        }

        public static readonly AllianceCityNormalizable Instance = new AllianceCityNormalizable();

        #region INormalizable

        public INEvent GetNextEvent(UserEditGuard user, DateTime time)
        {
            if (!AppModel.Settings.Features.AllianceCitiesEnabled)
                return null;

            var history = user.Alliance.City.Technology.LevelsHistory;
            if (history == null || history.Count == 0)
                return null;

            DateTime? lastHistoryProcessedDate = user.Alliance.City.Technology.LastHistoryProcessedDate;

            if (lastHistoryProcessedDate != null)
            {
                // Treats the last entry as the latest one, so the history is taken to be in
                // ascending date order.
                var latestHistoryItem = history.Last();
                if (latestHistoryItem.Date <= lastHistoryProcessedDate.Value)
                    return null;
            }
            // Example: with the processed date at day 3, entries at days 2, 4 and 6, and a time of
            // day 5, this picks day 4; a later call picks day 6 once the time reaches it.
            var nearestHistoryItem = history.FirstOrDefault(i => (lastHistoryProcessedDate == null || lastHistoryProcessedDate != null && i.Date > lastHistoryProcessedDate.Value) && i.Date <= time);
            if (nearestHistoryItem == null)
                return null;
            var eventTime = nearestHistoryItem.Date;
            return NormalizationWrapperUtility.Normalize(user, eventTime, (u, et, ne) =>
            {
                u.Alliance.City.Technology.LastHistoryProcessedDate = eventTime;
            });
        }

        #endregion
    }
}
