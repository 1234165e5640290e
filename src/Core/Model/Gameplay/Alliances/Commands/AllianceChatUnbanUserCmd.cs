/*
 * Lifts a user's chat ban in one room. After the server accepts, the local ban for that user and
 * room is removed, using the values taken from the sent request.
 */
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
    public class AllianceChatUnbanUserCmd
        : AllianceCmd<AllianceChatUnbanUserCmd.Input>
    {
        public class Input
        {
            [JsonAttribute("u")]
            public long UserId;
            [JsonAttribute("r")]
            public AllianceChatRoomId RoomId;
        }

        public AllianceChatUnbanUserCmd(long userId, AllianceChatRoomId roomId)
        {
            Init("AllianceManager.ChatUnbanUser", new Input
            {
                UserId = userId,
                RoomId = roomId
            });
        }

        protected override void OnOkPartial()
        {
            var request = Request.Value;

            using (var user = AppModel.EditUser())
            {
                user.Alliance.Chat.RemoveChatBan(request.UserId, request.RoomId);
            }
        }
    }
}
