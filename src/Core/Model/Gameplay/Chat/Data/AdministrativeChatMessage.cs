/*
 * JSON shape of a system message attached to a ChatMessage. Type is what ChatRoom.IsShow filters
 * on; the other fields are nullable or reference values, apart from Time, which always has a
 * value.
 */
using System;
using Assets.Core.Model.Gameplay.Map;
using Json;
using Assets.Core.Model.Gameplay.Achievements;

namespace Assets.Core.Model.Gameplay.Chat.Data {
    public class AdministrativeChatMessage {
        [Json("t")]
        public AdministrativeChatMessageType Type;

        [Json("u")]
        public long? UserId;

        [Json("g")]
        public MapPos UserPos;

        [Json("a")]
        public long? AllianceA;

        [Json("b")]
        public long? AllianceB;

        [Json("z")]
        public string AllianceNameA;

        [Json("x")]
        public string AllianceNameB;

        [Json("i")]
        public long? TowerId;

        [Json("n")]
        public int? TowerNumber;

        [Json("l")]
        public int? TowerLevel;

        [Json("p")]
        public MapPos TowerPos;

        [Json("c")]
        public AllianceAchievementTypeId? AchievementTypeId;

        [Json("h")]
        public long? AchievementLevel;

        /// <summary>
        /// Separate from the enclosing ChatMessage.Time, which is the value ChatRoom uses to place
        /// admin messages.
        /// </summary>
        [Json("d")]
        public DateTime Time;

        [Json("s")]
        public long? Points;

        [Json("f")]
        public string Name;

        [Json("m")]
        public DateTime? BannedUntil;

        [Json("j")]
        public string BanReason;
    }
}
