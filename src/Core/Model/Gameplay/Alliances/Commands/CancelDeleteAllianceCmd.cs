/*
 * Cancels a pending alliance deletion by sending the request to the alliance's segment. On success
 * it clears the user's deletion flag and time and queues an alliance change event.
 */
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
	public class CancelDeleteAllianceCmd : GameCmd<long, Void>
	{
		public CancelDeleteAllianceCmd(long allianceId)
		{
			EventCategory = EventCategory.Alliance;
			// Reads the note from AllianceNotes at construction, so the alliance must already be
			// cached.
			Init("CancelDeleteAlliance", allianceId).SetSegment(AppModel.AllianceNotes[allianceId].SegmentId);
		}

		protected override void OnOk(Void result)
		{
			using (UserEditGuard userEdit = AppModel.EditUser())
			{
				userEdit.Alliance.DeletionInProgress = false;
				userEdit.Alliance.DeletionTime = null;
				userEdit.Alliance.OnChanged.Enqueue();
			}
		}
	}
}
