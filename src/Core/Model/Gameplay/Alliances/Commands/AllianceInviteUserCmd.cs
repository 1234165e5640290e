/*
 * Invites a user to the alliance. On a partial OK, a returned invitation is stored and an
 * invite-sent notification is raised, and a returned member is added straight to membership.
 * OnOkFull only raises the notification.
 */
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
    public class AllianceInviteUserCmd
        : AllianceCmd<long, AllianceInviteUserCmd.Output>
    {
        public class Output
        {
            [JsonAttribute("i")]
            public AllianceInvitation Invitation;
            [JsonAttribute("m")]
            public AllianceMember Member;
        }

        public AllianceInviteUserCmd(long userId)
        {
            Init("Alliance.InviteUser", userId);
        }

        protected override void OnOkPartial(Output output)
        {
            using (var user = AppModel.EditUser())
            {
                if (output.Invitation != null)
                {
                    user.Alliance.Membership.AddInvitation(output.Invitation);
                    user.Notifications.AllianceInviteSent();
                }
                // This is checked separately from the invitation, so a reply carrying both stores
                // the invitation and adds the member.
                if (output.Member != null)
                {
                    user.Alliance.Membership.AddMember(output.Member);
                }
            }
        }

        protected override void OnOkFull(Output output)
        {
            using (var user = AppModel.EditUser())
            {
                user.Notifications.AllianceInviteSent();
            }
        }
    }
}
