/*
 * Serialized occupation state of a user: the occupied users' entries and the user's own entry when
 * occupied. It can be replaced wholesale from another instance and hashed.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Users;
using Json;

namespace Assets.Core.Model.Gameplay.Occupation
{
    public class UserOccupationData : IUpdatable<UserOccupationData>
    {
        [JsonAttribute("u")]
        public List<UserOccupationInfo> UserOccupationInfos;

        [JsonAttribute("o")]
        public UserOccupationInfo OwnOccupationInfo;

        public void Update(UserEditGuard user, UserOccupationData other)
        {
            // Takes the other instance's list and entry references instead of merging, then
            // signals OnChanged through the user's occupation wrapper.
            UserOccupationInfos = other.UserOccupationInfos;
            OwnOccupationInfo = other.OwnOccupationInfo;

            user.Occupation.OnChanged.Enqueue();
        }

        public int CalcHash()
        {
            // Order-sensitive hash folding each entry's GetHashCode with multiplier 397; a null
            // list adds nothing before the own entry is folded in, and a null own entry counts as
            // 0.
            var hash = 0;
            if (UserOccupationInfos != null)
            {
                hash = UserOccupationInfos.Aggregate(hash,
                    (current, occupationInfo) => current*397 ^ occupationInfo.GetHashCode());
            }

            hash = hash*397 ^ (OwnOccupationInfo == null ? 0 : OwnOccupationInfo.GetHashCode());

            return hash;
        }
    }
}
