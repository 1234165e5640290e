/*
 * Sends the SetUserInviter user-edit command, recording who invited the user and through which
 * social network. Edit writes the same two values into the user's CommonData, and the Input fields
 * travel under the JSON keys i and c.
 */
using Assets.Core.Model.Common.Analytics;

namespace Assets.Core.Model.Gameplay.Invitation.Commands
{
    public class SetUserInviterCmd : Network.GameServer.UserEditCmd<SetUserInviterCmd.Input, Network.GameServer.Void>
    {
        public SetUserInviterCmd(string socialId, SocialInvitationNetworkId socialInvitationNetworkId)
        {
            // Tags the command for analytics as a profile event.
            EventCategory = EventCategory.Profile;

            const string Cmd = "SetUserInviter";
            var input = new Input
            {
                InviterSocialId = socialId,
                SocialInvitationNetworkId = socialInvitationNetworkId,
            };
            Init(Cmd, input);
        }

        protected override void Edit(UserEditGuard user, Input input, Network.GameServer.Void output)
        {
            user.RawGameData.CommonData.InviterSocialId = input.InviterSocialId;
            user.RawGameData.CommonData.SocialInvitationNetworkId = input.SocialInvitationNetworkId;
        }

        public class Input
        {
            [Json.Json("i")]
            public string InviterSocialId;
            [Json.Json("c")]
            public SocialInvitationNetworkId SocialInvitationNetworkId;
        }
    }
}
