/*
 * Requests ban info for a set of chat rooms and stores the reply in the chat manager. OnStarting
 * first checks the cached copy of each room, and OnOk hands the returned dictionary to
 * UpdateBanInfos.
 */
using System.Collections.Generic;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Chat {
    public class ChatGetBanInfoCmd : GameCmd<ChatGetBanInfoCmd.Input, ChatGetBanInfoCmd.Output> {
        public class Input {
            [JsonAttribute("r")]
            public string[] RoomIds;
        }

        public class Output {
            [JsonAttribute("r")]
            public Dictionary<string, BanRoomInfo> RoomsInfo;
        }

        readonly string[] _roomIds;

        public ChatGetBanInfoCmd(string[] roomIds) {
            _roomIds = roomIds;
            Init("GetBanInfo", new Input { RoomIds = roomIds, });
        }

        /// <summary>
        /// Returns false as soon as one room has no cached info, or its AddedTime plus
        /// BanInfoTimeout is already in the past. It returns true only when every room's info is
        /// fresh. An empty room array yields true.
        /// </summary>
        protected override bool OnStarting() {
            foreach(var roomId in _roomIds) {
                var roomBanInfo = AppModel.Chat.GetBanInfo(roomId);
                if(roomBanInfo == null || roomBanInfo.AddedTime + ChatManager.BanInfoTimeout < AppModel.ServerTime.UtcNow) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A null reply is ignored; otherwise RoomsInfo is passed on as received, even if null.
        /// </summary>
        protected override void OnOk(Output result) {
            if(result == null) {
                return;
            }
            AppModel.Chat.UpdateBanInfos(result.RoomsInfo);
        }
    }
}
