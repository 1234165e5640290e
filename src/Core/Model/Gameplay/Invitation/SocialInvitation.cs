/*
 * A serialized record of one social invitation: the invitee's social id, optional user id, name,
 * date, avatar URL and network, with a hash built from these values.
 */
using System;

namespace Assets.Core.Model.Gameplay.Invitation
{
    public class SocialInvitation
    {
        [Json.Json("i")]
        public string UserSocialId;
        [Json.Json("u")]
        public long? UserId;
        [Json.Json("n")]
        public string Name;
        [Json.Json("d")]
        public DateTime? Date;
        [Json.Json("p")]
        public string AvatarUrl;
        [Json.Json("c")]
        public SocialInvitationNetworkId SocialInvitationNetworkId;

        /// <summary>
        /// Hashes the invitation's values, so an equal invitation read anew hashes alike and
        /// UserInvitationData.CalcHash changes only when an invitation does.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                // Each step multiplies by 397 and XORs in the next field, so field order matters;
                // unchecked lets the products wrap instead of throwing.
                var hash = UserSocialId != null ? UserSocialId.GetHashCode() : 0;
                hash = hash * 397 ^ UserId.GetHashCode();
                hash = hash * 397 ^ (Name != null ? Name.GetHashCode() : 0);
                // A Date with no value hashes to 0, just as a null string does.
                hash = hash * 397 ^ Date.GetHashCode();
                hash = hash * 397 ^ (AvatarUrl != null ? AvatarUrl.GetHashCode() : 0);
                hash = hash * 397 ^ (int) SocialInvitationNetworkId;
                return hash;
            }
        }
    }
}
