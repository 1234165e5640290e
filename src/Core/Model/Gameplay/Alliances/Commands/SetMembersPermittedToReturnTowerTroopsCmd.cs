/*
 * Holds two commands that set which alliance members may return troops, one for towers and one for
 * slots. Each sends the member id list to the alliance's segment, and on success stores that list
 * in the matching property of the alliance tower model.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
	public class SetMembersPermittedToReturnTowerTroopsCmd : AllianceCmd<List<long>>
	{
		private readonly List<long> _membersIds;

		public SetMembersPermittedToReturnTowerTroopsCmd(List<long> membersIds)
		{
			_membersIds = membersIds;
			// The segment is read from the user's alliance at construction, under a read guard
			// that is disposed right after Init.
			using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
			{
				Init("SetMembersPermittedToReturnTowerTroops", membersIds).SetSegment(user.Alliance.SegmentId);
			}
		}

		protected override void OnOkPartial()
		{
			using (UserEditGuard user = AppModel.EditUser())
			{
				user.Alliance.Towers.MembersPermittedToReturnTowerTroops = _membersIds;
			}
		}
	}

	public class SetMembersPermittedToReturnTowerTroopsFromSlots : AllianceCmd<List<long>>
	{
		private readonly List<long> _membersIds;

		public SetMembersPermittedToReturnTowerTroopsFromSlots(List<long> membersIds)
		{
			_membersIds = membersIds;
			using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
			{
				Init("SetMembersPermittedToReturnTowerTroopsFromSlots", membersIds).SetSegment(user.Alliance.SegmentId);
			}
		}

		protected override void OnOkPartial()
		{
			using (UserEditGuard user = AppModel.EditUser())
			{
				// Same flow as the tower command; only the request name and the target property
				// differ.
				user.Alliance.Towers.MembersPermittedToReturnTowerTroopsFromSlots = _membersIds;
			}
		}
	}
}
