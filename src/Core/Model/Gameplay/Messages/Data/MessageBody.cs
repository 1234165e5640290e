/*
 * Payload of a message, read from short JSON keys. ElvesUnityMessageTraits reads TypeId to choose
 * the adviser, and Message.HasBattleResultData checks TypeId together with BattleResult. Nullable
 * value fields let "not sent" differ from zero, while AllianceAchievementLevel has no such null
 * state.
 */
using System;
using Assets.Core.Model.Gameplay.Achievements;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.ExternalSlots;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Core.Model.Gameplay.Technologies;
using Assets.Core.Model.Gameplay.Troops;
using Json;

namespace Assets.Core.Model.Gameplay.Messages.Data
{
    /// <summary>
    /// What a message tells. TypeId says which of the other fields are set; the rest stay null.
    /// </summary>
    public class MessageBody
    {
        [Json("t")]
        public MessageTypeId TypeId;

        /// <summary>
        /// MessageDialog sorts its messages by this time, breaking ties by header id.
        /// </summary>
        [Json("d")]
        public DateTime Time;

        [Json("f")]
        public long? UserIdFrom;

        [Json("o")]
        public long? UserIdTo;

        [Json("x")]
        public string Text;

        [Json("br")]
        public BattleResult BattleResult;

        /// <summary>
        /// Written as Troops.Troops because plain Troops here names the namespace
        /// Assets.Core.Model.Gameplay.Troops, which the enclosing namespace exposes before the
        /// using directive applies.
        /// </summary>
        [Json("tr")]
        public Troops.Troops Troops;

        [Json("rs")]
        public Resources Resources;

        [Json("a")]
        public long? AllianceId;

        [Json("ar")]
        public AllianceMemberRankId? AllianceRankId;

        [Json("aa")]
        public AllianceAchievementTypeId? AllianceAchievementTypeId;

        /// <summary>
        /// Read together with AllianceAchievementTypeId; being a plain int it cannot mark itself as
        /// absent.
        /// </summary>
        [Json("al")]
        public int AllianceAchievementLevel;

        [Json("ac")]
        public AllianceCityMessageInfo AllianceCityMessageInfo;

        [Json("cu")]
        public long? ChangedUserId;

        [Json("te")]
        public int? TechnologyId;

        /// <summary>
        /// The level of the researched technology in a scientific report.
        /// </summary>
        [Json("tl")]
        public int? TechnologyLevel;

        [Json("dp")]
        public DrawingPart DrawingPart;

        [Json("rl")]
        public long? RaidLocationId;

        /// <summary>
        /// Both map positions are MapPos objects, so either may be null.
        /// </summary>
        [Json("fm")]
        public MapPos FromMapPos;

        [Json("tm")]
        public MapPos ToMapPos;

        [Json("rw")]
        public RatingWinners RatingWinners;

        [Json("ti")]
        public TournamentMessageInfo TournamentInfo;

        [Json("eb")]
        public ExternalBuildingInfo ExternalBuildingInfo;

        [Json("bn")]
        public string BanReason;
    }
}
