/*
 * Supplies failover behaviour for HTTP requests in two shared forms. The disabled form reports no
 * retries, no timeouts and no request ids, and ignores every event. The game-server form keeps all
 * its state in static fields: timeouts and the read-extension flag from Initalize, a process-wide
 * request id counter, and one statistics object whose counters and revision are incremented
 * atomically on each event. AutorefreshStarting attaches the change since the last sent snapshot
 * to an auto-refresh request.
 */
using System.Threading;
using Assets.Core.Dependencies;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.AutoRefresh;
using System.Globalization;

namespace Assets.Core.Model.Network.HttpServer.Failover
{
    public static class HttpFailover
    {
        public static readonly HttpFailoverDisabled Disabled = new HttpFailoverDisabled();
        public static readonly HttpFailoverByGameServer ByGameServer = new HttpFailoverByGameServer();
    }

    public sealed class HttpFailoverDisabled : IHttpFailover
    {
        public bool ReadTimeoutExtending { get { return false; } }
        public int Retries { get { return 0; } }
        public int[] Timeouts { get { return null; } }
        public string GetNextRequestId() { return null;}

        public void OnRetrySent() {}
        public void OnTimeout() {}
        public void OnTimeoutOnRead() {}
        public void OnExtendedTimeoutReadDone() {}
        public void OnRequestResultNotFound() {}
        public void OnRequestResultRestored() {}
    }

    public sealed class HttpFailoverByGameServer : IHttpFailover
    {
        private static readonly FailoverStatistics Statistics = new FailoverStatistics();

        private static FailoverStatistics _lastSentStatistics;
        private static bool _enableExtendingReadTimeout;
        private static long _requestId;
        private static int[] _timeouts;

        public static void Initalize(FailoverSettings settings)
        {
            // Until this runs Timeouts is null and Retries is 0, and a settings object without
            // timeouts has the same effect.
            _timeouts = settings.Timeouts;
            _enableExtendingReadTimeout = settings.ExtendedReadTimeoutEnabled;
        }

        public static void AutorefreshStarting(AutoRefreshRequestDto input) {
            var lastSentRevision = _lastSentStatistics != null ? _lastSentStatistics.Revision : 0;
            // Sends only when some event has happened since the last send; for example, last sent
            // revision 5 and current 8 sends the counters of those three events as deltas.
            if (Statistics.Revision > lastSentRevision)
            {
                var toSend = Statistics.Copy();
                // The first send compares against an all-zero baseline, so it carries the full
                // counts.
                var statsToSend = toSend.GetDelta(_lastSentStatistics ?? new FailoverStatistics());
                _lastSentStatistics = toSend;
                input.FailoverStatistics = statsToSend;
            }
        }

        /// <summary>
        /// The first timeout covers the initial attempt, so three timeouts give two retries.
        /// </summary>
        public int Retries { get { return Timeouts == null ? 0 : Timeouts.Length - 1; } }
        public bool ReadTimeoutExtending { get { return _enableExtendingReadTimeout; } }
        public int[] Timeouts { get { return _timeouts; } }

        public string GetNextRequestId()
        {
            // The atomic increment gives each caller a distinct id starting at 1, formatted
            // without culture-specific digits.
            return Interlocked.Increment(ref _requestId).ToString(CultureInfo.InvariantCulture);
        }

        public void OnRetrySent()
        {
            // Each event raises its own counter and the revision, and the raised revision marks
            // the statistics as unsent.
            Interlocked.Increment(ref Statistics.RetryRequestsSent);
            Interlocked.Increment(ref Statistics.Revision);
        }

        public void OnTimeout()
        {
            Interlocked.Increment(ref Statistics.Timeouts);
            Interlocked.Increment(ref Statistics.Revision);
        }

        public void OnTimeoutOnRead()
        {
            Interlocked.Increment(ref Statistics.TimeoutsOnRead);
            Interlocked.Increment(ref Statistics.Revision);
        }

        public void OnExtendedTimeoutReadDone()
        {
            Interlocked.Increment(ref Statistics.ExtendedTimeoutReadDone);
            Interlocked.Increment(ref Statistics.Revision);
        }

        public void OnRequestResultRestored()
        {
            Interlocked.Increment(ref Statistics.RequestsRestored);
            Interlocked.Increment(ref Statistics.Revision);
        }

        public void OnRequestResultNotFound()
        {
            Interlocked.Increment(ref Statistics.RequestsResponsesNotFound);
            Interlocked.Increment(ref Statistics.Revision);
        }
    }
}
