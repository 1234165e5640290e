/*
 * Declines an invitation the user received from an alliance optimistically: the invitation is
 * removed before the server answers, and Undo re-adds the stored invitation if the request fails.
 */
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
	public class DeclineAllianceInvitationCmd : UserEditCmd<long, Void>
	{
		/// <summary>
		/// Kept whole so Undo can restore it, not only its alliance id.
		/// </summary>
		private readonly UserAllianceInvitation _invitation;

		public DeclineAllianceInvitationCmd(UserAllianceInvitation invitation)
		{
			EventCategory = EventCategory.Alliance;
			_invitation = invitation;
			Init("Alliance.DeclineInvitation", invitation.AllianceId);
		}

		protected override void PreEdit(UserEditGuard user, long input)
		{
			user.Alliance.RemoveUserInvitation(_invitation.AllianceId);
		}

		protected override bool Undo(UserEditGuard user, long input)
		{
			user.Alliance.AddUserInvitation(_invitation);
			return false;
		}
	}
}
