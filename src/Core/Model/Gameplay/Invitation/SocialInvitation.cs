using System;

namespace Assets.Core.Model.Gameplay.Invitation
{
    /// <summary>
    /// One invited user. UserId and Date are nullable and stay null when missing from the payload.
    /// </summary>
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
    }
}
