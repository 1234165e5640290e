/*
 * Answers one request. Validate checks that the request can be answered and that today's count is
 * under the limit. PreEdit marks the request answered and adds one to the count, and Undo takes
 * that one back.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Help.Commands
{
    /// <summary>
    /// Answers another member's help request. The answer counts toward the player's daily limit
    /// at once, and the request cannot be answered again until the refreshes show the server's
    /// view of it.
    /// </summary>
    public class RespondAllianceHelpCmd : UserEditCmd<RespondAllianceHelpCmd.Input, Void>
    {
        public RespondAllianceHelpCmd(long userId, long requestId)
        {
            Init("AllianceHelp.Respond", new Input { UserId = userId, RequestId = requestId });
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            if (!user.Alliance.Help.CanRespond(input.RequestId))
                throw new ClientLogicException(ErrorCode.AllianceHelp_RequestIsNotFound, "Request can not be responded");
            // For example, a limit of 5 with 5 given today throws. A count stored for an earlier
            // day reads as 0, so the limit starts over each server day.
            if (RespondHelper.GetResponsesGiven(user) >= StaticData.Current.AllianceData.AllianceHelpMaxResponsesPerUserPerDayCount)
                throw new ClientLogicException("Responses limit for today is reached");
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            user.Alliance.Help.AddTemporaryResponse(input.RequestId);
            RespondHelper.AddResponsesGiven(user, 1);
            user.Alliance.Help.OnChanged.Enqueue();
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            // AddResponsesGiven clamps at 0 and resets the date to today. So if the day changed
            // after PreEdit, the count reads as 0, becomes -1 and is stored as 0.
            RespondHelper.AddResponsesGiven(user, -1);
            user.Alliance.Help.OnChanged.Enqueue();
            return false;
        }

        public class Input
        {
            [Json("u")]
            public long UserId;

            [Json("r")]
            public long RequestId;
        }
    }
}
