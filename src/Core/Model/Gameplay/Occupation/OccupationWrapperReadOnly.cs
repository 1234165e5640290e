/*
 * Read-only view over a user's occupation data, and holder of the two occupation events. The
 * constructor captures the game data and occupation data once, and every query reads through those
 * references. Derived amounts combine an entry from the occupation list with the note kept for the
 * same user id in AppModel.OccupiedUserNotes. Production per hour scales by the entry's
 * CollectionCoeff. Robbery value instead scales by a factor taken from the note's last visit date.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Occupation
{
    public abstract class OccupationWrapperReadOnly
    {
        protected UserGameData GameData;
        protected UserOccupationData OccupationData;

        /// <summary>
        /// Raised when the list of occupied users or the user's own entry changes as a whole.
        /// </summary>
        public UserEvent OnChanged = new UserEvent("OccupationWrapper.OnChanged");
        /// <summary>
        /// Raised with the single entry whose fields were merged in place.
        /// </summary>
        public UserEvent<UserOccupationInfo> OnUserOccupationStateChanged = new UserEvent<UserOccupationInfo>(
            "OccupationWrapper.OnUserOccupationStateChanged");

        protected OccupationWrapperReadOnly(User user)
        {
            GameData = user.GameData.MustBeUpdatable();
            OccupationData = user.GameData.OccupationData.MustBeUpdatable();
        }

        public bool HasData
        {
            get { return OccupationData != null; }
        }

        public IEnumerable<UserOccupationInfo> UserOccupationInfos
        {
            get
            {
                // Callers get an empty sequence when there is no data or no list, and a read-only
                // wrapper otherwise, so they cannot add to the list directly.
                return HasData && OccupationData.UserOccupationInfos != null
                    ? OccupationData.UserOccupationInfos.AsReadOnly()
                    : Enumerable.Empty<UserOccupationInfo>();
            }
        }

        public UserOccupationInfo OwnOccupationInfo
        {
            get { return !HasData ? null : OccupationData.OwnOccupationInfo; }
        }

        public bool IsUserOccupied
        {
            get { return OccupationData.OwnOccupationInfo != null; }
        }

        public bool IsOccupiedUsersLimitReached
        {
            // The limit counts as reached at equality, e.g. 5 entries against a maximum of 5
            // returns true.
            get { return UserOccupationInfos.Count() >= AppModel.Settings.Features.Occupation.MaximumOccupiedUsers; }
        }

        public UserOccupationInfo GetUserOccupationInfoById(long userId)
        {
            // Returns null both when there is no data and when no entry has this id.
            return !HasData
                ? null
                : OccupationData.UserOccupationInfos.FirstOrDefault(info => info.UserId == userId);
        }

        public double GetMaxCollectionCount(long userId)
        {
            // Hourly production multiplied by the collection period setting; e.g. 120 per hour
            // with a period of 8 gives 960.
            return GetProductionPerHour(userId)*AppModel.Settings.Features.Occupation.MaximumCollectionPeriod;
        }

        public double GetProductionPerHour(long userId)
        {
            var note = AppModel.OccupiedUserNotes[userId];
            var occupationInfo = GetUserOccupationInfoById(userId);
            // Both a note and an occupation entry are required; a missing one gives 0 rather than
            // an exception.
            if (note == null || occupationInfo == null)
            {
                return 0;
            }

            // The note supplies the level and the occupation entry supplies the coefficient.
            return AppModel.OccupiedUserNotes.GetCollectingResourcesPerHour(note.Level, occupationInfo.CollectionCoeff);
        }

        public double GetRobberyValue(long userId)
        {
            var note = AppModel.OccupiedUserNotes[userId];
            // Without a last visit date there is nothing to rob, so the result is 0.
            if (note == null || note.LastVisitDate == null)
            {
                return 0;
            }

            // Unlike OccupiedUserNoteManager.GetRobberyValue, this result is not floored.
            return AppModel.OccupiedUserNotes.GetCollectingResourcesPerHour(note.Level,
                AppModel.OccupiedUserNotes.GetCollectingFactor(note.LastVisitDate.Value));
        }
    }
}
