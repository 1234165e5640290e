/*
 * Expels a member from the alliance by user id. After the server confirms, it removes that member
 * object from the membership model.
 */
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
	public class RemoveFromAllianceCmd : AllianceCmd<long>
	{
		private readonly AllianceMember _member;
		
		public RemoveFromAllianceCmd(AllianceMember member)
		{
			_member = member;
			Init("Alliance.RemoveFromAlliance", member.UserId);
		}
		
		protected override void OnOkPartial()
		{
			using (UserEditGuard user = AppModel.EditUser())
				user.Alliance.Membership.RemoveMember(_member);
		}
	}
}
