/*
 * Reply to a refresh request: the session id, the latest known message id and a list of per-room
 * message updates.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Chat.Data {
    public class ChatRefreshResponse {
        [Json("s")]
        public long SessionId;

        [Json("i")]
        public long KnownMessageId;
    
        [Json("r")]
        public List<ChatRoomUpdate> RoomUpdates;
    }
}
