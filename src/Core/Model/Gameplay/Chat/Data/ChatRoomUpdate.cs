/*
 * One room's batch of messages within a ChatRefreshResponse, keyed by RoomId.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Chat.Data {
    public class ChatRoomUpdate {
        [Json("r")]
        public string RoomId;

        [Json("m")]
        public List<ChatMessage> Messages;
    }
}
