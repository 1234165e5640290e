using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Quests.Data;
using Json;

namespace Assets.Core.Model.Gameplay.Messages.Data
{
    /// <summary>
    /// Result of a finished tournament as reported to the player and to the alliance.
    /// </summary>
    public class TournamentMessageInfo
    {
        [Json("n")]
        public string Name;

        [Json("s")]
        public DateTime TournamentStartDate;

        [Json("e")]
        public DateTime TournamentEndDate;

        /// <summary>
        /// When the player's alliance trial ends, if it had not ended by the start.
        /// </summary>
        [Json("tf")]
        public DateTime? TrialFinishExpectedDate;

        [Json("pa")]
        public bool PureAllianceTourmanent;

        [Json("bp")]
        public bool HasAlliancePointsBonus;

        [Json("br")]
        public bool HasAllianceRatingBonus;

        [Json("us")]
        public TournamentUserMessageSubType UserMessageSubType;

        [Json("as")]
        public TournamentAllianceMessageSubType AllianceMessageSubType;

        [Json("up")]
        public List<TournamentStatisticsItem> UserPointsGathered;

        [Json("ap")]
        public long AlliancePointsGathered;

        /// <summary>
        /// The player's share of the alliance points.
        /// </summary>
        [Json("au")]
        public double AllianceUserPointsGathered;
    }
}
