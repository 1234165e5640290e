/*
 * Withdraws the user's own request to join an alliance optimistically: PreEdit removes the request
 * before the server answers, and Undo puts the stored request back if the call fails.
 */
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
	public class CancelAllianceRequestCmd : UserEditCmd<long, Void>
	{
		/// <summary>
		/// Kept whole so Undo can re-add the exact request rather than just its alliance id.
		/// </summary>
		private readonly UserAllianceRequest _request;

		public CancelAllianceRequestCmd(UserAllianceRequest request)
		{
			EventCategory = EventCategory.Alliance;
			_request = request;
			Init("Alliance.CancelRequest", request.AllianceId);
		}

		protected override void PreEdit(UserEditGuard user, long input)
		{
			user.Alliance.RemoveUserRequest(_request.AllianceId);
		}

		protected override bool Undo(UserEditGuard user, long input)
		{
			user.Alliance.AddUserRequest(_request);
			return false;
		}
	}
}
