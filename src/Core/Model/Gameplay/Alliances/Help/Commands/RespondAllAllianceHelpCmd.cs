/*
 * Answers several requests in one command. Validate picks the request ids and keeps them in
 * _requestIds. PreEdit copies them into the input, marks each as answered locally and raises the
 * day's count by how many were picked. Undo lowers the count by the same number, so PreEdit and
 * Undo depend on Validate having run first.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Help.Commands
{
    /// <summary>
    /// Answers every request of one kind that the player can still answer, up to the daily limit.
    /// </summary>
    public class RespondAllAllianceHelpCmd : UserEditCmd<RespondAllAllianceHelpCmd.Input, Void>
    {
        private List<long> _requestIds;

        public RespondAllAllianceHelpCmd(AllianceHelpRequestTypeId typeId)
        {
            Init("AllianceHelp.RespondAll", new Input { TypeId = typeId });
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            // Left is zero or negative once the limit is used up; Take then yields nothing and
            // Validate throws. For example, a limit of 10 with 7 given today leaves 3, so at most
            // the first 3 answerable requests are taken.
            var left = StaticData.Current.AllianceData.AllianceHelpMaxResponsesPerUserPerDayCount - RespondHelper.GetResponsesGiven(user);
            var requests = user.Alliance.Help.GetAllianceRequestsByTypeId(input.TypeId);
            _requestIds = requests == null
                ? new List<long>()
                : requests.Where(r => user.Alliance.Help.CanRespond(r.Id)).Select(r => r.Id).Take(left).ToList();
            if (_requestIds.Count == 0)
                throw new ClientLogicException(ErrorCode.AllianceHelp_RequestIsNotFound, "No requests to respond");
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            input.RequestIds = _requestIds;
            foreach (var requestId in _requestIds)
                user.Alliance.Help.AddTemporaryResponse(requestId);
            RespondHelper.AddResponsesGiven(user, _requestIds.Count);
            user.Alliance.Help.OnChanged.Enqueue();
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            // Only the count is rolled back; the temporary responses from PreEdit stay in place.
            RespondHelper.AddResponsesGiven(user, -_requestIds.Count);
            user.Alliance.Help.OnChanged.Enqueue();
            return false;
        }

        public class Input
        {
            [Json("t")]
            public AllianceHelpRequestTypeId TypeId;

            [Json("r")]
            public List<long> RequestIds;
        }
    }
}
