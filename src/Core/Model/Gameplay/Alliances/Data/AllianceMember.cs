/*
 * Records for pending invitations and for alliance members. An invitation pairs the invited and
 * inviting user ids with a date. A member carries a rank, two bool flags, a state, optional visit,
 * stats and join times, a map position and two troop-stat snapshots.
 */
using System;
using Assets.Core.Model.Gameplay.Map;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    #region Data

    public class AllianceInvitation
    {
        [Json("u")]
        public long UserId;
        [Json("i")]
        public long InviterUserId;
        [Json("d")]
        public DateTime Date;
    }

    public class AllianceMember
    {
        [Json("u")]
        public long UserId;
        [Json("r")]
        public AllianceMemberRankId RankId;
        [Json("c")]
        public bool CanUseAntigen;
        [Json("d")]
        public bool CanMakeDiplomaticDecision;
        [Json("s")]
        public AllianceMemberState State;
        [Json("l")]
        public DateTime? LastVisitDate;
        [Json("w")]
        public DateTime? StatsTime;
        [Json("j")]
        public DateTime? JoinDate;
        [Json("m")]
        public MapPos MapPos;
        [Json("z")]
        public AllianceUserTroopsStats UserTroopsStats;

        /// <summary>
        /// Same type as UserTroopsStats, kept as a separate snapshot under its own key.
        /// </summary>
        [Json("y")]
        public AllianceUserTroopsStats UserTroopsStatsLastWeek;
    }

    public class AllianceMemberState
    {
        /// <summary>
        /// The member state records the date it was set, a state id and a free-text comment.
        /// </summary>
        [Json("d")]
        public DateTime Date;
        [Json("s")]
        public AllianceMemberStateId StateId;
        [Json("c")]
        public string StateComment;
    }
    #endregion
}
