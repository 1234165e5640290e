/*
 * Declines every join request the alliance has received, and on success clears all of them from
 * the membership model at once.
 */
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
	public class DeclineAllAllianceRequestsCmd : AllianceCmd
	{
		public DeclineAllAllianceRequestsCmd()
		{
			Init("Alliance.DeclineAllRequests");
		}

		protected override void OnOkPartial()
		{
			using (UserEditGuard user = AppModel.EditUser())
				user.Alliance.Membership.RemoveAllRequestReceived();
		}
	}
}
