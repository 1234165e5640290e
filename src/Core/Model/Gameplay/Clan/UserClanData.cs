/*
 * Holds a user's clan lists; Update takes the other object's list references rather than copies
 * and raises the clan change event.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Users.Data;
using Json;

namespace Assets.Core.Model.Gameplay.Clan
{
    public class UserClanData : IUpdatable<UserClanData>
    {
        [JsonAttribute("m")]
        public List<ClanMember> Members;

        [JsonAttribute("i")]
        public List<ClanInvitation> Invitations;

        public void Update(UserEditGuard user, UserClanData other)
        {
            Members = other.Members;
            Invitations = other.Invitations;
            user.Clan.OnChanged.Enqueue();
        }

        public int CalcHash()
        {
            // Order matters, and null lists add nothing, so null and empty lists both hash to 0;
            // one member with hash h gives 0*397 ^ h = h.
            int hash = 0;
            if (Members != null)
                foreach (var member in Members)
                    hash = hash*397 ^ member.GetHashCode();
            if (Invitations != null)
                foreach (var invitation in Invitations)
                        hash = hash*397 ^ invitation.GetHashCode();
            return hash;
        }
    }
}
