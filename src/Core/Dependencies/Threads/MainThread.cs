/*
 * Records which thread is the main thread and routes work onto it. InitOnMainThread must be called
 * once from that thread before IsCurrent, CheckCurrent, DispatchOrEnqueue or
 * TryDispatchEventQueuesOnMainThread is used, or those throw. Other threads hand work over through
 * the shared ActionQueue. The main thread drains that queue with
 * TryDispatchEventQueuesOnMainThread, which then gives each registered IPostponeEvents subscriber
 * a time-limited turn.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Assets.Core.Dependencies.Logging;

#endregion

namespace Assets.Core.Dependencies.Threads
{
    public static class MainThread
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (MainThread));

        private static readonly ActionQueue ActionQueue = new ActionQueue();

        /// <summary>
        /// Duplicates are not checked: a subscriber added twice is dispatched twice per round.
        /// </summary>
        private static readonly List<IPostponeEvents> Subscribers = new List<IPostponeEvents>();

        private static Thread _mainThread;

        /// <summary>
        /// Determines in which thread the current code is being executed.
        /// Must be a Main Thread only.
        /// </summary>
        public static bool IsCurrent
        {
            get
            {
                if (_mainThread == null) throw new InvalidOperationException("MainThread is not set");

                return _mainThread == Thread.CurrentThread;
            }
        }

        /// <summary>
        /// Determines in which thread the current code is being executed.
        /// MainThread may not be initialized yet.
        /// </summary>
        public static bool IsCurrentUnsafe
        {
            // Before init this reports true on any thread, while IsCurrentSafe reports false, so
            // callers choose by the default they need.
            get { return _mainThread == null || _mainThread == Thread.CurrentThread; }
        }

        /// <summary>
        /// Determines in which thread the current code is being executed.
        /// </summary>
        public static bool IsCurrentSafe {
            get { return _mainThread != null && _mainThread == Thread.CurrentThread; }
        }

        /// <summary>
        /// Throws with the caller's location in the message. GetCallerName's frame count assumes it
        /// is called from exactly here.
        /// </summary>
        public static void CheckCurrent() {
            if (!IsCurrent) throw new InvalidOperationException("method must be called on Main Thread\r\n" + GetCallerName());
        }

        public static void Enqueue(string tag, Action action)
        {
            if (action == null) throw new ArgumentNullException("action");

            ActionQueue queue = ActionQueue;
            if (queue == null)
                throw new InvalidOperationException("MainThreadEventQueue is not initialized");

            queue.Enqueue(tag, action);
        }

        /// <summary>
        /// On the main thread the action runs before this returns, and an exception is logged in
        /// the same format ActionQueue uses. On other threads the action is queued and runs at the
        /// next dispatch. Throws if init has not run, because it reads IsCurrent.
        /// </summary>
        public static void DispatchOrEnqueue(string tag, Action action)
        {
            if (action == null) throw new ArgumentNullException("action");

            ActionQueue queue = ActionQueue;
            if (queue == null)
                throw new InvalidOperationException("MainThreadEventQueue is not initialized");

            if (!IsCurrent)
            {
                queue.Enqueue(tag, action);
            }
            else
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Log.Error(
                        string.Format("{0}: action thrown exception - {1}", tag, e.Message), e);
                }
            }
        }
        
        /// <summary>
        /// A second call throws, even from the same thread.
        /// </summary>
        public static void InitOnMainThread()
        {
            if (_mainThread != null) throw new InvalidOperationException("MainThreadId is already set");
            _mainThread = Thread.CurrentThread;
        }

        /// <summary>
        /// Throws off the main thread. Queued actions run first, then the subscribers; the result
        /// is true if at least one subscriber's Dispatch returned true, and false when there are
        /// none.
        /// </summary>
        public static bool TryDispatchEventQueuesOnMainThread(TimeSpan timeLimit)
        {
            CheckCurrent();

            ActionQueue queue = ActionQueue;
            if (queue != null)
                queue.Dispatch();

            return RunSubscribersAndGetResult(timeLimit);
        }

        private static bool RunSubscribersAndGetResult(TimeSpan timeLimit)
        {
            // Every subscriber is dispatched before the results are combined, so none is skipped
            // this round.
            return Subscribers.Select(s => s.Dispatch(timeLimit)).ToList().Any(dr => dr);
        }

        public static void AddSubscriber(IPostponeEvents subscriber)
        {
            Subscribers.Add(subscriber);
        }

        /// <summary>
        /// The constructor argument 1 skips this method's own frame, and GetFrame(1) skips
        /// CheckCurrent, so the reported frame is CheckCurrent's caller. NoInlining keeps that
        /// count from shifting. The line number is 0 without debug symbols, and any failure returns
        /// a fixed placeholder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetCallerName()
        {
            try
            {
                var st = new System.Diagnostics.StackTrace(1, true);
                var frame = st.GetFrame(1);
                var callerMethod = frame.GetMethod();
                return string.Format("{0}.{1}(), line {2}",
                    callerMethod.DeclaringType.Name, callerMethod.Name, frame.GetFileLineNumber());
            }
            catch
            {
                return "<stack trace failed>";
            }
        }
    }
}
