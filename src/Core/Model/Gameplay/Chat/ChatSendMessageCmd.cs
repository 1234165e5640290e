/*
 * Sends a chat message to a room as the game server command ChatSendMessage, with the text and
 * room id under short JSON keys. A reply whose Status is false is stored as a ban on that room,
 * with its end time and reason, through AppModel.Chat.UpdateBanInfo.
 */
using System;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Chat {
    public class ChatSendMessageCmd : GameCmd<ChatSendMessageCmd.Input, ChatSendMessageCmd.Output> {
        public const int MaxMessageLength = 1024;
        
        private readonly string _roomId;

        public ChatSendMessageCmd(string message, string roomId) {
            _roomId = roomId;
            Init("ChatSendMessage", new Input { Message = message, RoomId = roomId});
        }

        protected override void OnOk(Output output) {
            // A null output or a true Status leaves the ban info unchanged.
            if (output != null && output.Status == false) {
                AppModel.Chat.UpdateBanInfo(_roomId, new BanRoomInfo {
                    BannedUnil = output.BannedUntil,
                    Reason = output.BanReason
                });
            }
        }

        public class Input {
            [Json("r")]
            public string RoomId;
            
            [Json("m")] 
            public string Message;
        }

        public class Output {
            [Json("s")]
            public bool Status;
            [Json("b")]
            public DateTime? BannedUntil;
            [Json("r")]
            public string BanReason;
        }
    }
}
