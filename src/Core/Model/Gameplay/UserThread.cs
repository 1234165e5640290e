/*
 * Runs a background loop that, about once per TickMs while not suspended, starts an auto-refresh
 * request if one is due. It then opens an edit guard to normalize the user, refresh quests,
 * alliance and city state, and send trigger events. The refresh request runs asynchronously: its
 * callbacks set _refreshTimeMs to pace the next attempt and clear _refreshCmd when it finishes,
 * and TryStartRefresh checks both before starting another. Dispose signals the stop event, joins
 * the thread and aborts any pending request.
 */
using System;
using System.Reflection;
using System.Threading;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Logging;
using Assets.Core.Model.Gameplay.AutoRefresh;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.HttpServer;

namespace Assets.Core.Model.Gameplay
{
    public class UserThread : IDisposable
    {
        public const int TickMs = 1000;
        /// <summary>
        /// This is the minimum gap between refresh attempts, counted from the last start or error.
        /// </summary>
        public const int AutoRefreshRetryTimeoutMs = 45 * 1000;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public bool AutoRefreshEnabled { get; private set; }

        private bool _suspended;
        private ManualResetEvent _eventStop;
        private Thread _thread;
        public volatile bool BackgroundGameCmdAllowed = true;
        private volatile Network.HttpServer.IHttpCmd _refreshCmd;
        /// <summary>
        /// Tick count of the last refresh start or error; Int32.MinValue means there is no wait, so
        /// the next tick may start a refresh.
        /// </summary>
        private volatile int _refreshTimeMs = Int32.MinValue;

        public bool Suspended
        {
            get { return _suspended; }
            set
            {
                _suspended = value;
                if (!_suspended)
                {
                    // Resume user thread immediately
                    _refreshTimeMs = Int32.MinValue;
                }
            }
        }

        public UserThread()
        {
            AutoRefreshEnabled = AppModel.Settings.GameServer.AutoRefreshEnabled;
            _eventStop = new ManualResetEvent(false);
            _thread = new Thread(ThreadProc) { IsBackground = true };
            _thread.Start();
        }

        public void Dispose()
        {
            ManualResetEvent eventStop = _eventStop;
            Thread thread = _thread;
            if (eventStop == null || thread == null)
                return;
            // Set wakes the loop's WaitOne at once, and Join waits for the current iteration to
            // finish before the fields are cleared.
            eventStop.Set();
            thread.Join();
            _eventStop = null;
            _thread = null;
            IHttpCmd refreshCmd = _refreshCmd;
            if (refreshCmd != null)
            {
                _refreshCmd = null;
                refreshCmd.Abort();
            }
            Log.InfoFormat("Disposed");
        }

        private void ThreadProc()
        {
            Log.InfoFormat("Started (auto_refresh = {0})", AutoRefreshEnabled);
            while (true)
            {
                if (!Suspended)
                {
                    try
                    {
                        TryStartRefresh();
                        using (var user = AppModel.EditUser())
                        {
                            Normalizer.Normalize(user);
                            if (BackgroundGameCmdAllowed)
                            {
                                user.Quests.Refresh();
                            }
                            user.Alliance.RefreshAlliance();
                            user.Alliance.City.RefreshCity();
                            AppModel.Triggers.SendEvents(user);
                            AppModel.Advertising.TryTrackIngameTime();
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception ends only this iteration; the loop keeps ticking.
                        Log.Error("User thread excpetion", ex);
                    }
                }
                // Serves as both the tick delay and the stop check: it returns true only when
                // Dispose has set the event.
                if (_eventStop.WaitOne(TickMs))
                    break;
            }
            Log.InfoFormat("Stopped");
        }

        private void TryStartRefresh()
        {
            if (!AutoRefreshEnabled)
                return; // Disabled
            if (!BackgroundGameCmdAllowed)
                return; // Revision Error
            if (_refreshCmd != null)
                return; // Wait for response
            int refreshTimeMs = _refreshTimeMs;
            // Example: an error at tick 5000 stores 5000; at 30000 the gap is 25000 and the
            // attempt is skipped, while at 50000 it is 45000 and a new request starts. If
            // TickCount has wrapped below the stored value, the first test fails and the request
            // starts.
            if (refreshTimeMs != Int32.MinValue)
            {
                int tickCount = Environment.TickCount;
                if (tickCount >= refreshTimeMs && (tickCount - refreshTimeMs) < AutoRefreshRetryTimeoutMs)
                    return; // Rate limit
            }
            var cmd = new AutoRefreshCmd();
            cmd
                .IfOk(IfRefreshOk)
                .IfError(IfRefreshError)
                .IfFinished(IfRefreshFinished)
                ;
            // Stored and time-stamped before Execute so that the next tick sees a pending request
            // and returns.
            _refreshCmd = cmd;
            _refreshTimeMs = Environment.TickCount;
            _refreshCmd.Execute();
        }

        private void IfRefreshOk(IGameCmd cmd)
        {
            // Success clears the wait, so the next tick may refresh again once the finished
            // callback has cleared _refreshCmd.
            _refreshTimeMs = Int32.MinValue;
            new SendLogsCmd().Execute();
        }

        private void IfRefreshError(IGameCmd cmd)
        {
            _refreshTimeMs = Environment.TickCount;
        }

        private void IfRefreshFinished(IGameCmd cmd)
        {
            _refreshCmd = null;
        }
    }
}
