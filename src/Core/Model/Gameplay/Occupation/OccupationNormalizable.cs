/*
 * Tells the normalizer when the next occupation event is due, and refreshes derived fields of each
 * occupied-user record along the way. GetNextEvent returns nothing when the feature is off or
 * there is no data. Otherwise it checks the player's own occupation and then every occupied user,
 * keeps the earliest collection start strictly before the given time, and wraps that record in an
 * NEventOccupationStartCollection. The shared Instance is stateless, so one object serves every
 * user.
 */
using System;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Normalization;

namespace Assets.Core.Model.Gameplay.Occupation
{
    public class OccupationNormalizable : INormalizable
    {
        public static readonly OccupationNormalizable Instance = new OccupationNormalizable();

        public INEvent GetNextEvent(UserEditGuard user, DateTime time)
        {
            if (!AppModel.Settings.Features.Occupation.Enabled || !user.Occupation.HasData)
            {
                return null;
            }

            UserOccupationInfo occupationInfo = null;
            if (user.Occupation.IsUserOccupied)
            {
                var collectionStartTime = GetCollectionStartTime(user.Occupation.OwnOccupationInfo, time);
                // time shrinks each time a start is found, so a later record wins only if it
                // starts strictly earlier. Example: time 10:00 with starts 09:00 and 08:00 selects
                // 08:00.
                if (collectionStartTime != null && collectionStartTime < time)
                {
                    time = collectionStartTime.Value;
                    occupationInfo = user.Occupation.OwnOccupationInfo;
                }
            }

            foreach (var userOccupationInfo in user.Occupation.UserOccupationInfos)
            {
                // Every occupied record is recalculated on each call, even when no event is
                // returned.
                NormalizeOccupationInfo(user, userOccupationInfo);
                var collectionStartTime = GetCollectionStartTime(userOccupationInfo, time);
                if (collectionStartTime != null && collectionStartTime < time)
                {
                    time = collectionStartTime.Value;
                    occupationInfo = userOccupationInfo;
                }
            }

            return occupationInfo == null ? null : new NEventOccupationStartCollection(occupationInfo, time);
        }

        private static void NormalizeOccupationInfo(UserEditGuard user, UserOccupationInfo occupationInfo)
        {
            // The recalculated values are built on a copy and applied through Update, not written
            // to the live record field by field.
            UserOccupationInfo info = new UserOccupationInfo
            {
                UserId = occupationInfo.UserId,
                OccupationStartTime = occupationInfo.OccupationStartTime,
                CollectionCoeff = occupationInfo.CollectionCoeff,
                LastCollectionTime = occupationInfo.LastCollectionTime,
                ResourceTypeId = occupationInfo.ResourceTypeId,
                State = occupationInfo.State,
                ResourcesCollected = occupationInfo.ResourcesCollected,
            };

            // A record that is not collecting cannot be collected, and any leftover collected
            // amount is reset to empty.
            if (info.State != OccupationState.Collecting)
            {
                info.CanBeCollected = false;
                if (info.ResourcesCollected.Capacity() > 0)
                {
                    info.ResourcesCollected = new Resources();
                }
            }
            else
            {
                var minimumCollectionPeriod = AppModel.Settings.Features.Occupation.MinimumCollectionPeriod;
                // Without a previous collection, the start here is occupation start plus
                // MinimumCollectionPeriod. Example: 4 h minimum, start 10:00, checked at 19:00
                // gives 5 h, so the record can be collected.
                var time = info.LastCollectionTime ?? info.OccupationStartTime.AddHours(minimumCollectionPeriod);
                var timeSpan = (AppModel.ServerTime.UtcNow - time);
                info.CanBeCollected = timeSpan.TotalHours >= minimumCollectionPeriod;

                var note = AppModel.OccupiedUserNotes[info.UserId];
                // Without a note for the user, the collected amount is left as it was.
                if (note != null)
                {
                    var maxCollectionPeriod = AppModel.Settings.Features.Occupation.MaximumCollectionPeriod;
                    var perHour = AppModel.OccupiedUserNotes.GetCollectingResourcesPerHour(note.Level,
                        info.CollectionCoeff);
                    var collected = Resources.FromType(info.ResourceTypeId,
                        perHour * Math.Min(maxCollectionPeriod, timeSpan.TotalHours));
                    // The amount is replaced only when its capacity changes.
                    if (!collected.Capacity().Equals(info.ResourcesCollected.Capacity()))
                    {
                        info.ResourcesCollected = collected;
                    }
                }
            }

            occupationInfo.Update(user, info);
        }

        private static DateTime? GetCollectionStartTime(UserOccupationInfo occupationInfo, DateTime time)
        {
            if (occupationInfo.State != OccupationState.CollectionDelay)
            {
                return null;
            }

            var collectionStartTime = occupationInfo.OccupationStartTime.AddHours(AppModel.Settings.Features.Occupation.CollectionStartDelayHours);
            // A start equal to time is returned here, but the caller's strict comparison then
            // skips it.
            return time < collectionStartTime ? (DateTime?) null : collectionStartTime;
        }
    }
}
