/*
 * Cancels an invitation the alliance sent to a user by sending the invited user's id. Once the
 * server confirms, it removes that same invitation object from the alliance membership model.
 */
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
	public class CancelAllianceInvitationCmd : AllianceCmd<long>
	{
		private readonly AllianceInvitation _invitation;
		
		public CancelAllianceInvitationCmd(AllianceInvitation invitation)
		{
			_invitation = invitation;
			Init("Alliance.CancelInvitation", invitation.UserId);
		}

		protected override void OnOkPartial()
		{
			using (UserEditGuard user = AppModel.EditUser())
				user.Alliance.Membership.RemoveInvitation(_invitation);
		}
	}
}
