/*
 * Declines one user's request to join the alliance by sending the requesting user's id. Only after
 * the server confirms is that request object removed from the received requests in the membership
 * model.
 */
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
	public class DeclineAllianceRequestCmd : AllianceCmd<long>
	{
		private readonly AllianceRequest _allianceRequest;
		
		public DeclineAllianceRequestCmd(AllianceRequest allianceRequest)
		{
			EventCategory = EventCategory.Alliance;
			_allianceRequest = allianceRequest;
			Init("Alliance.DeclineRequest", allianceRequest.UserId);
		}

		protected override void OnOkPartial()
		{
			using (UserEditGuard user = AppModel.EditUser())
				user.Alliance.Membership.RemoveRequestReceived(_allianceRequest);
		}
	}
}
