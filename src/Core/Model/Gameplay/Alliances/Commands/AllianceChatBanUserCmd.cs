/*
 * Bans a user from one alliance chat room for a span of time. After the server accepts,
 * OnOkPartial reads the sent request back from Request.Value. It then records the ban locally with
 * the same user, room and duration.
 */
using System;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
    public class AllianceChatBanUserCmd
        : AllianceCmd<AllianceChatBanUserCmd.Input>
    {
        public class Input
        {
            [JsonAttribute("u")]
            public long UserId;

            [JsonAttribute("t")]
            public TimeSpan Time;
            
            [JsonAttribute("r")]
            public AllianceChatRoomId RoomId;
        }

        public AllianceChatBanUserCmd(long userId, AllianceChatRoomId roomId, TimeSpan bannedTime)
        {
            Init("AllianceManager.ChatBanUser", new Input
            {
                UserId = userId,
                Time = bannedTime,
                RoomId = roomId
            });
        }

        protected override void OnOkPartial()
        {
            // Reading the request back means the command needs no output, and the local ban
            // matches exactly what was sent.
            var request = Request.Value;

            using (var user = AppModel.EditUser())
            {
                user.Alliance.Chat.AddChatBan(request.UserId, request.RoomId, request.Time);
            }
        }
    }
}
