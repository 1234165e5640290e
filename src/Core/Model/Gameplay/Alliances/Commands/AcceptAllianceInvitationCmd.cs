/*
 * Accepts a pending alliance invitation by alliance id. Validate rejects the call if the user is
 * already in an alliance or has no invitation from that alliance. After success, the normal edit
 * and the full-refresh edit do the same two things. Each raises the accepted-invitation
 * notification and reports the join event to advertising, so both happen whichever path the base
 * class runs.
 */
using Assets.Core.Model.Common.Advertising.Enum;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Network.GameServer;
using System.Linq;
using Assets.Core.Model.Gameplay.Alliances.Data;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
    public class AcceptAllianceInvitationCmd : UserEditCmd<long, Void>
    {
        public AcceptAllianceInvitationCmd(long allianceId)
        {
            this.EventCategory = EventCategory.Alliance;
            Init("Alliance.AcceptInvitation", allianceId);
        }

        protected override void Validate(UserReadGuard user, long allianceId)
        {
            if (user.Alliance.UserAllianceId.HasValue)
                throw new ClientLogicException(ErrorCode.Alliance_UserAlreadyInAlliance, "User already in alliance");

            // FirstOrDefault yields null when no invitation matches, and that null leads to the
            // not-found error.
            var invitation = user.Alliance.UserAllianceInvitations.FirstOrDefault(i => i.AllianceId == allianceId);
            if (invitation == null)
                throw new ClientLogicException(ErrorCode.Alliance_InvitationNotFound, "Alliance invitation not found.");
        }

        protected override void Edit(UserEditGuard user, long input, Void output)
        {
            user.Notifications.AcceptAllianceInvitation();
            AppModel.Advertising.Report(EAdvertisingEvent.JoinOrCreateAlliance);
        }

        protected override void EditOnFullUserRefresh(UserEditGuard user, long input, Void output)
        {
            user.Notifications.AcceptAllianceInvitation();
            AppModel.Advertising.Report(EAdvertisingEvent.JoinOrCreateAlliance);
        }
    }
}
