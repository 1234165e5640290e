/*
 * Mutating counterpart of the read-only occupation wrapper. It adds or merges an occupied user's
 * entry in the shared occupation list and removes entries by user id. Inserting a new entry or
 * removing raises OnChanged, while merging into an existing entry raises only the per-user state
 * event.
 */
using System.Linq;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Occupation
{
    public class OccupationWrapper : OccupationWrapperReadOnly
    {
        public OccupationWrapper(User user)
            : base(user)
        {
        }

        public void AddOccupiedUser(UserEditGuard user, UserOccupationInfo userOccupationInfo)
        {
            // Finds the entry by UserId, so one user never gets two entries through this method.
            var occupationInfo =
                OccupationData.UserOccupationInfos.FirstOrDefault(x => x.UserId == userOccupationInfo.UserId);
            if (occupationInfo == null)
            {
                OccupationData.UserOccupationInfos.Add(userOccupationInfo);
                OnChanged.Enqueue();
            }
            else
            {
                // Copies the incoming fields into the existing object, which keeps references held
                // elsewhere valid; UserOccupationInfo.Update enqueues OnUserOccupationStateChanged
                // itself.
                occupationInfo.Update(user, userOccupationInfo);
            }
        }

        public void RemoveOccupiedUserById(long userOccupiedId)
        {
            // Removes every entry with that id, and OnChanged is enqueued even when nothing
            // matched.
            OccupationData.UserOccupationInfos.RemoveAll(info => info.UserId == userOccupiedId);
            OnChanged.Enqueue();
        }
    }
}
