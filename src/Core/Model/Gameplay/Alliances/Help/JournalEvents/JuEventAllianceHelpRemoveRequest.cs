/*
 * Journal event that, when applied, removes the user's alliance help request with the stored id
 * and then enqueues the help change notification.
 */
using Assets.Core.Model.Gameplay.Journal;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Help.JournalEvents
{
	public class JuEventAllianceHelpRemoveRequest : JEvent
	{
		#region PersistentState
		[JsonAttribute("r")]
		private long _requestId;
		[JsonAttribute("w")]
		private bool _towerOccupied;
		#endregion

		public override void Apply(UserEditGuard user)
		{
			user.Alliance.Help.RemoveUserRequest(_requestId);
			user.Alliance.Help.OnChanged.Enqueue();
		}
	}
}
