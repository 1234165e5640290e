/*
 * Removes one of the user's own alliance help requests, chosen by id. Validate looks the request
 * up and keeps it in RemovedRequest; PreEdit then removes it, Undo adds that same object back, and
 * Edit raises a notification with its type. Only Validate assigns RemovedRequest, so the other
 * steps depend on it having run first.
 */
namespace Assets.Core.Model.Gameplay.Alliances.Help.Commands {
	using Assets.Core.Model.Common.Collections;
	using Assets.Core.Model.Common.Errors;
	using Assets.Core.Model.Gameplay.Alliances.Help.Data;
	using Assets.Core.Model.Network.GameServer;
	using System;
	using Void = Assets.Core.Model.Network.GameServer.Void;
	
	public abstract class BaseRemoveRequestAllianceHelpCmd : UserEditCmd<long, Void>
	{
		/// <summary>
		/// Set only in Validate; stays null until a matching request is found.
		/// </summary>
		protected UserAllianceHelpRequest RemovedRequest;

		protected BaseRemoveRequestAllianceHelpCmd(string commandName, long requestId)
		{
			this.Init(commandName, requestId);
		}

		/// <summary>
		/// A null or empty request list and an id with no match both fail with the same not-found
		/// error code, differing only in message.
		/// </summary>
		protected override void Validate(UserReadGuard user, long requestId)
		{
			if (!user.Alliance.UserAllianceId.HasValue)
			{
				throw new ClientLogicException(ErrorCode.Alliance_UserIsNotAllianceMember, "User is not a member of alliance");
			}
			var requests = user.Alliance.Help.GetUserRequests();
			if (requests.IsNullOrEmpty())
			{
				throw new ClientLogicException(ErrorCode.AllianceHelp_RequestIsNotFound, "No requests");
			}
			this.RemovedRequest = requests.Find(r => r.Id == requestId);
			if (this.RemovedRequest == null)
			{
				throw new ClientLogicException(ErrorCode.AllianceHelp_RequestIsNotFound, "Request specified doesn't exist");
			}
		}

		protected override void PreEdit(UserEditGuard user, long requestId)
		{
			user.Alliance.Help.RemoveUserRequest(requestId);
			user.Alliance.Help.OnChanged.Enqueue();
		}

		protected override bool Undo(UserEditGuard user, long requestId)
		{
			user.Alliance.Help.AddUserRequest(this.RemovedRequest);
			user.Alliance.Help.OnChanged.Enqueue();
			return false;
		}

		protected override void Edit(UserEditGuard user, long requestId, Void output)
		{
			base.Edit(user, requestId, output);
			if (this.RemovedRequest == null)
			{
				return;
			}
			user.Notifications.AllianceHelpRequestsChanged(this.RemovedRequest.TypeId, true);
		}
	}
}
