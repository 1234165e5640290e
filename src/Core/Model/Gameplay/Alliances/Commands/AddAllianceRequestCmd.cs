/*
 * Sends a join request to an alliance, routed to that alliance's segment through AllianceNotes.
 * The server reply may carry a pending request, a membership, or both. A request is stored on the
 * user. A membership makes the user a Recruit of the alliance and refreshes alliance data.
 */
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
    public class AddAllianceRequestCmd
        : GameCmd<AddAllianceRequestCmd.Input, AddAllianceRequestCmd.Output>
    {
        public class Input
        {
            [JsonAttribute("a")]
            public long AllianceId;
        }

        public class Output
        {
            [JsonAttribute("r")]
            public UserAllianceRequest AllianceRequest;
            [JsonAttribute("m")]
            public AllianceMember AllianceMember;
        }
        
        /// <summary>
        /// Kept because Output carries no alliance id; OnOk needs it to set UserAllianceId.
        /// </summary>
        readonly long _allianceId;

        public AddAllianceRequestCmd(long allianceId)
        {
            _allianceId = allianceId;
            EventCategory = EventCategory.Alliance;

            Init("Alliance.AddRequest", new Input
            {
                AllianceId = allianceId
            }).SetSegment(AppModel.AllianceNotes[allianceId].SegmentId);
        }

        protected override void OnOk(Output result)
        {
            using (var user = AppModel.EditUser())
            {
                if (result.AllianceRequest != null)
                {
                    user.Alliance.AddUserRequest(result.AllianceRequest);
                }
                if (result.AllianceMember != null)
                {
                    user.Alliance.UserAllianceId = _allianceId;
                    user.Alliance.UserRankId = AllianceMemberRankId.Recruit;
                    user.Alliance.RefreshAlliance();
                }
            }
        }
    }
}
