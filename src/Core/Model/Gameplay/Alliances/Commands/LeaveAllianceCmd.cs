/*
 * Leaves the alliance, or for a leader starts its deletion. On success a Leader keeps membership
 * and gets DeletionInProgress set with the server's DeletionTime, while any other rank has its
 * alliance id and rank cleared.
 */
using System;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
	public class LeaveAllianceCmd : GameCmd<long, LeaveAllianceCmd.Output>
	{
		public LeaveAllianceCmd(long allianceId)
		{
			EventCategory = EventCategory.Alliance;
			// Requires the alliance note to be cached, since its SegmentId is read at
			// construction.
			Init("LeaveAlliance", allianceId).SetSegment(AppModel.AllianceNotes[allianceId].SegmentId);
		}

		protected override void OnOk(Output result)
		{
			using (UserEditGuard userEdit = AppModel.EditUser())
			{
				if (userEdit.Alliance.UserRankId == Data.AllianceMemberRankId.Leader && userEdit.Alliance.UserRankId != null)
				{
					userEdit.Alliance.DeletionInProgress = true;
					userEdit.Alliance.DeletionTime = result.DeletionTime;
					userEdit.Alliance.OnChanged.Enqueue();
				}
				else
				{
					userEdit.Alliance.UserAllianceId = null;
					userEdit.Alliance.UserRankId = null;
				}
			}
		}

		public class Output
		{
			[JsonAttribute("t")]
			public DateTime DeletionTime;
		}
	}
}
