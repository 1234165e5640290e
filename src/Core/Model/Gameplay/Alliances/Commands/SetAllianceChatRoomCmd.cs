/*
 * Sets an alliance chat room's name and allowed ranks. The room data is built once and sent to the
 * server, and after success it is stored in the user's alliance chat under the same room id.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
	public class SetAllianceChatRoomCmd : AllianceCmd<SetAllianceChatRoomCmd.Input>
	{
		private readonly AllianceChatRoomId _roomId;
		private readonly AllianceChatRoomData _room;

		public SetAllianceChatRoomCmd(AllianceChatRoomId roomId, string name, IEnumerable<AllianceMemberRankId> allowedRanks)
		{
			_roomId = roomId;
			// Built once so that the object sent and the object stored on success are the same
			// instance.
			_room = new AllianceChatRoomData(name, allowedRanks);
			Init("AllianceManager.SetChatRoom", new Input
			{
				RoomId = _roomId,
				Room = _room,
			});
		}

		protected override void OnOkPartial()
		{
			using (UserEditGuard user = AppModel.EditUser())
			{
				user.Alliance.Chat.SetRoom(_roomId, _room);
			}
		}

		public class Input
		{
			[JsonAttribute("r")]
			public AllianceChatRoomId RoomId;
			[JsonAttribute("s")]
			public AllianceChatRoomData Room;
		}
	}
}
