/*
 * Removes an alliance chat room on the server, then from two local places: the room list in the
 * user's alliance model and the matching custom room in the app chat.
 */
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
	public class RemoveAllianceChatRoomCmd : AllianceCmd<RemoveAllianceChatRoomCmd.Input>
	{
		private readonly AllianceChatRoomId _roomId;

		public RemoveAllianceChatRoomCmd(AllianceChatRoomId roomId)
		{
			_roomId = roomId;
			Init("AllianceManager.RemoveChatRoom", new Input
			{
				RoomId = roomId,
			});
		}

		protected override void OnOkPartial()
		{
			long allianceId;
			string customRoomId;
			using (UserEditGuard user = AppModel.EditUser())
			{
				// With no alliance id nothing is removed locally, including the app chat room,
				// because that room's id is built from the alliance id.
				if (user.Alliance.UserAllianceId == null) return;
				allianceId = user.Alliance.UserAllianceId.Value;
				user.Alliance.Chat.RemoveRoom(_roomId);
			}
			// Runs after the edit guard is disposed, using the alliance id captured inside it.
			customRoomId = AppModel.Chat.GetCustomAllianceRoomId(allianceId, _roomId);
			{
				AppModel.Chat.RemoveRoom(customRoomId);
			}
		}

		public class Input
		{
			[JsonAttribute("r")]
			public AllianceChatRoomId RoomId;
		}
	}
}
