using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Troops;
using Json;

namespace Assets.Core.Model.Gameplay.Locations
{
    /// <summary>
    /// Per-location battle and antigen statistics, stored under short JSON keys.
    /// </summary>
    public class LocationStatsData
    {
        [Json("b")]
        public int BattlesCount;

        /// <summary>
        /// Keyed by user id.
        /// </summary>
        [Json("s")]
        public Dictionary<long, UserStats> UserStatsById;

        [Json("a")]
        public double AntigenGained;

        [Json("t")]
        public double AntigenSent;

        [Json("r")]
        public double AntigenReceived;

        [Json("x")]
        public double AntigenSpent;

        [Json("p")]
        public double AntigenReceivedPenalty;

        [Json("m")]
        public Troops.Troops TroopsMutated;

        [Json("l")]
        public Losses LossesFromTowerGuard;

        /// <summary>
        /// Shared by tower guard losses and each user's attack and defense losses.
        /// </summary>
        public class Losses
        {
            [Json("p")]
            public double Percents;

            [Json("l")]
            public Troops.Troops Troops;
        }

        /// <summary>
        /// Counters for one user at this location. Each Successfull count is kept beside its total
        /// count.
        /// </summary>
        public class UserStats
        {
            [Json("b")]
            public int BattlesCount;

            [Json("o")]
            public int OccupationCount;

            [Json("so")]
            public int OccupationSuccessfullCount;

            [Json("i")]
            public int IntelligenceCount;

            [Json("si")]
            public int IntelligenceSuccessfullCount;

            [Json("d")]
            public int DefenseCount;

            [Json("sd")]
            public int DefenseSuccessfullCount;

            [Json("ta")]
            public Losses AttackLosses;

            [Json("tl")]
            public Losses DefenseLosses;

            [Json("c")]
            public int CollectionsCount;

            [Json("r")]
            public double CollectedResources;

            /// <summary>
            /// List of artifact ids
            /// </summary>
            [Json("a")]
            public List<int> ArtifactsIssued;
        }
    }
}
