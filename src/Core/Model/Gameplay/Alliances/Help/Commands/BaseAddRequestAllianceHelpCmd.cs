/*
 * Adds the request locally before the server answers. BuildRequest takes the next personal id from
 * the help data and writes it into both the input and the new request, so the id sent with the
 * command matches the local one. Edit later finds the request by that id to store the server's id,
 * and Undo takes out the same object PreEdit added. Validate fills HelpRequestType for subclasses
 * and must run before they read it.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Help.Commands
{
    /// <summary>
    /// Adds one of the player's help requests. Validate checks membership, the kind of request
    /// and its limit; PreEdit adds the request that BuildRequest makes, numbered with the next
    /// personal id, and the server's answer gives it its id. Subclasses fill in the fields of
    /// their kind.
    /// </summary>
    public abstract class BaseAddRequestAllianceHelpCmd : UserEditCmd<BaseAddRequestAllianceHelpCmd.Input, BaseAddRequestAllianceHelpCmd.Output>
    {
        /// <summary>
        /// Set by PreEdit; Undo removes this exact instance, so it is null if PreEdit has not run.
        /// </summary>
        private UserAllianceHelpRequest _request;

        /// <summary>
        /// Null until Validate finds the type in static data; it stays null only when Validate
        /// throws.
        /// </summary>
        protected AllianceHelpRequestType HelpRequestType;

        protected BaseAddRequestAllianceHelpCmd(Input input)
        {
            Init("AllianceHelp.AddRequest", input);
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            if (!user.Alliance.UserAllianceId.HasValue)
                throw new ClientLogicException(ErrorCode.Alliance_UserIsNotAllianceMember, "User is not a member of alliance");

            // A TypeId that is missing from the static list ends the command with
            // AllianceHelp_RequestTypeIsNotFound.
            HelpRequestType = StaticData.Current.AllianceData.AllianceHelpRequestTypes.Find(t => t.TypeId == input.TypeId);
            if (HelpRequestType == null)
                throw new ClientLogicException(ErrorCode.AllianceHelp_RequestTypeIsNotFound, "Request type is not found");

            // The limit check also takes AttackEntityId, so the same kind may be allowed or
            // refused depending on the target.
            if (!user.Alliance.Help.CanCreateNewRequest(input.TypeId, input.AttackEntityId))
                throw new ClientLogicException("Can not create new request of type {0}", input.TypeId);
        }

        protected virtual UserAllianceHelpRequest BuildRequest(UserEditGuard user, Input input)
        {
            // Stored in the input, which Edit reads to find the request again.
            input.PersonalRequestId = user.Alliance.Help.NextRequestId;
            // Id stays 0 until Edit copies the server's RequestId; RespondedUserIds starts empty
            // rather than null.
            return new UserAllianceHelpRequest
            {
                PersonalRequestId = input.PersonalRequestId,
                TypeId = input.TypeId,
                State = AllianceHelpRequestState.Created,
                Important = input.Important,
                Description = input.Description,
                RequestTime = user.Normalization.Time,
                RespondedUserIds = new List<long>(),
            };
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            _request = BuildRequest(user, input);
            user.Alliance.Help.AddUserRequest(_request);
            user.Alliance.Help.OnChanged.Enqueue();
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {
            // Looked up by personal id instead of using _request; when no request with that id is
            // found, only the notification and change event follow.
            var request = user.Alliance.Help.GetUserRequestByPersonalId(input.PersonalRequestId);
            if (request != null)
                request.Id = output.RequestId;
            user.Notifications.AllianceHelpRequestsChanged(input.TypeId, false);
            user.Alliance.Help.OnChanged.Enqueue();
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            user.Alliance.Help.UndoAddUserRequest(_request);
            user.Alliance.Help.OnChanged.Enqueue();
            return false;
        }

        public class Input
        {
            [Json("t")]
            public AllianceHelpRequestTypeId TypeId;

            [Json("p")]
            public long PersonalRequestId;

            [Json("i")]
            public bool Important;

            [Json("s")]
            public string Description;

            [Json("d")]
            public int? DurationIndex;

            [Json("a")]
            public long? AttackEntityId;

            [Json("b")]
            public long? BuildingId;

            [Json("o")]
            public long? UpgradableObjectId;

            [Json("r")]
            public Resources ResourcesRequested;
        }

        public class Output
        {
            [Json("i")]
            public long RequestId;
        }
    }
}
