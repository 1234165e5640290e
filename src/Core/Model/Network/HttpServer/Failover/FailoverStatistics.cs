/*
 * Counts failover events and reports them as deltas. A caller snapshots the counters with Copy and
 * later calls GetDelta against an earlier snapshot. Each counter that changed becomes its
 * difference and each unchanged one becomes null, so the DTO, serialized under short JSON keys,
 * carries only the counters that moved. Revision is copied but left out of the delta.
 */
using System;
using Assets.Core.Dependencies;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.AutoRefresh;

namespace Assets.Core.Model.Network.HttpServer.Failover
{
    /// <summary>
    /// We need to collect statistics about failover,
    /// thing that we want to collect are:
    ///  - how many times request was retransmitted
    ///  - how many times retransmitted requests was lost
    ///  - how many times timeouts happenned
    ///    - on read
    ///    - on execute
    ///  - how many times abort was called on waiting response
    /// </summary>
    public class FailoverStatistics
    {
        /// <summary>
        /// Compared between snapshots to tell whether anything changed since the last one.
        /// </summary>
        public int Revision;
        public int RetryRequestsSent;
        public int Timeouts;
        public int TimeoutsOnRead;
        public int ExtendedTimeoutReadDone;
        public int AbortDuringRead;
        public int RequestsRestored;
        public int RequestsResponsesNotFound;

        /// <summary>
        /// Snapshot used as the baseline for a later GetDelta; it is a separate object, so later
        /// increments on this instance do not alter it.
        /// </summary>
        public FailoverStatistics Copy()
        {
            var copy = new FailoverStatistics
            {
                Revision = this.Revision,
                RetryRequestsSent = this.RetryRequestsSent,
                Timeouts = this.Timeouts,
                TimeoutsOnRead = this.TimeoutsOnRead,
                ExtendedTimeoutReadDone = this.ExtendedTimeoutReadDone,
                AbortDuringRead = this.AbortDuringRead,
                RequestsRestored = this.RequestsRestored,
                RequestsResponsesNotFound = this.RequestsResponsesNotFound
            };
            return copy;
        }

        /// <summary>
        /// The baseline must not be null, since DiffOrNull reads its fields directly.
        /// </summary>
        public FailoverStatisticsDto GetDelta(FailoverStatistics original)
        {
            var dto = new FailoverStatisticsDto
            {
                RetryRequestsSent = DiffOrNull(original, stats => stats.RetryRequestsSent),
                Timeouts = DiffOrNull(original, stats => stats.Timeouts),
                TimeoutsOnRead = DiffOrNull(original, stats => stats.TimeoutsOnRead),
                ExtendedTimeoutReadDone = DiffOrNull(original, stats => stats.ExtendedTimeoutReadDone),
                AbortDuringRead = DiffOrNull(original, stats => stats.AbortDuringRead),
                RequestsRestored = DiffOrNull(original, stats => stats.RequestsRestored),
                RequestsResponsesNotFound = DiffOrNull(original, stats => stats.RequestsResponsesNotFound)
            };

            return dto;
        }

        /// <summary>
        /// Example: 7 now against 4 in the baseline gives 3, while 4 against 4 gives null rather
        /// than 0.
        /// </summary>
        private int? DiffOrNull(FailoverStatistics other, Func<FailoverStatistics, int> valueFunc)
        {
            var value = valueFunc(this);
            var otherValue = valueFunc(other);
            if (value == otherValue)
            {
                return null;
            }

            return value - otherValue;
        }
    }

    /// <summary>
    /// Nullable fields let unchanged counters stay null, and the JSON attributes map them to
    /// one-letter keys.
    /// </summary>
    public class FailoverStatisticsDto
    {
        [Json.JsonAttribute("n")]
        public int? RetryRequestsSent;
        [Json.JsonAttribute("t")]
        public int? Timeouts;
        [Json.JsonAttribute("a")]
        public int? TimeoutsOnRead;
        [Json.JsonAttribute("e")]
        public int? ExtendedTimeoutReadDone;
        [Json.JsonAttribute("b")]
        public int? AbortDuringRead;
        [Json.JsonAttribute("d")]
        public int? RequestsRestored;
        [Json.JsonAttribute("m")]
        public int? RequestsResponsesNotFound;
    }
}
