/*
 * Answers the join-academy prompt, sending whether it was cancelled. On success, the current
 * server time is stored as LastJoinAcademyAskTime whichever answer was given.
 */
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
    public class AllianceRespondJoinAcademyCmd : GameCmdNoResult<AllianceRespondJoinAcademyCmd.Input>
    {
        public class Input
        {
            [JsonAttribute("c")]
            public bool Cancelled;
        }

        public AllianceRespondJoinAcademyCmd(bool cancelled)
        {
            Init("Alliance.RespondJoinAcademy", new Input
            {
                Cancelled = cancelled
            });
        }

        protected override void OnOk()
        {
            using (var user = AppModel.EditUser())
            {
                user.Alliance.LastJoinAcademyAskTime = AppModel.ServerTime.UtcNow;
            }
        }
    }
}
