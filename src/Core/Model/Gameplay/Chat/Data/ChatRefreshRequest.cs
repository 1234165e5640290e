/*
 * Body of a chat refresh request: session id, last known message id and room ids. RoomIds starts
 * as an empty list so ids can be added directly.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Chat.Data {
    public class ChatRefreshRequest {
        [Json("s")]
        public long SessionId;

        [Json("i")]
        public long KnownMessageId;

        [Json("r")]
        public List<string> RoomIds;

        public ChatRefreshRequest() {
            RoomIds = new List<string>();
        }
    }
}
