/*
 * Ban details for one chat room, stamped with the server time at creation so that the cached
 * copy's age can be measured.
 */
using System;

namespace Assets.Core.Model.Gameplay.Chat {
    public class BanRoomInfo {
        [Json.JsonAttribute("r")]
        public string Reason;

        [Json.JsonAttribute("u")]
        public DateTime? BannedUnil;

        /// <summary>
        /// Not serialized; set in the constructor, and ChatGetBanInfoCmd compares it against
        /// BanInfoTimeout.
        /// </summary>
        [Json.JsonSkip]
        public DateTime AddedTime;

        public BanRoomInfo() {
            AddedTime = AppModel.ServerTime.UtcNow;
        }
    }
}
