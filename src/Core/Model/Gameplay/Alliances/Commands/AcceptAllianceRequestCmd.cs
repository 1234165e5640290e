/*
 * Accepts another user's join request by sending that user's id. On a partial OK, one user edit
 * removes the received request and adds the member returned by the server.
 */
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
    public class AcceptAllianceRequestCmd
        : AllianceCmd<long, AllianceMember>
    {
        readonly AllianceRequest _request;

        public AcceptAllianceRequestCmd(AllianceRequest request)
        {
            _request = request;
            Init("Alliance.AcceptRequest", request.UserId);
        }

        protected override void OnOkPartial(AllianceMember output)
        {
            using (var user = AppModel.EditUser())
            {
                user.Alliance.Membership.RemoveRequestReceived(_request);
                user.Alliance.Membership.AddMember(output);
            }
        }
    }
}
