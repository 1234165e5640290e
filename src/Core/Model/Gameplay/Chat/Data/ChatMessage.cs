/*
 * One chat message as exchanged in JSON. ChatRoom relies on Id order for clear-room cuts and on
 * Time for placing admin messages, and a non-null AdministrativeMessage keeps a message through a
 * clear.
 */
using System;
using Json;

namespace Assets.Core.Model.Gameplay.Chat.Data {
    public class ChatMessage {
        [Json("i")]
        public long Id;

        [Json("t")]
        public DateTime Time;

        [Json("u")]
        public long UserId;

        [Json("s")]
        public int UserSegmentId;

        [Json("n")]
        public string UserName;
        
        [Json("m")]
        public string Text;

        [Json("c")]
        public bool ClearRoom;

        [Json("d")]
        public AdministrativeChatMessage AdministrativeMessage;

        /// <summary>
        /// Local only: skipped by JSON, starts true, and set false by ChatRoom for admin messages
        /// added as unread.
        /// </summary>
        [JsonSkip]
        public volatile bool IsRead = true;

        /// <summary>
        /// Shallow copy: the AdministrativeMessage object is shared, not duplicated.
        /// </summary>
        public ChatMessage Copy() {
            return new ChatMessage {
                Id = Id,
                AdministrativeMessage = AdministrativeMessage,
                ClearRoom = ClearRoom,
                IsRead = IsRead,
                Text = Text,
                Time = Time,
                UserId = UserId,
                UserName = UserName,
                UserSegmentId = UserSegmentId
            };
        }
    }
}
