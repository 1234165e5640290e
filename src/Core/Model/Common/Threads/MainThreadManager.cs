/*
 * Records which thread is the main one and routes work to it. DispatchOrEnqueue runs an action at
 * once on the main thread or queues it, and TryDispatchEventQueuesOnMainThread later drains the
 * queues there. InitOnMainThread must be called once, from the main thread, before IsCurrent,
 * CheckCurrent or DispatchOrEnqueue are used, since those throw while the thread is unset.
 */
namespace Assets.Core.Model.Common.Threads
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using Events;
    using Dependencies.Logging;

    public class MainThreadManager
    {
        static readonly ILog Log = LogManager.GetLogger(typeof (MainThreadManager));

        Thread _mainThread;

        public bool IsCurrent
        {
            get
            {
                if (_mainThread == null)
                    throw new InvalidOperationException("MainThread is not set");

                return _mainThread == Thread.CurrentThread;
            }
        }

        /// <summary>
        /// The two variants differ only while no thread is set: Unsafe then answers true, Safe
        /// answers false, and neither throws.
        /// </summary>
        public bool IsCurrentUnsafe {
            get { return _mainThread == null || _mainThread == Thread.CurrentThread; }
        }

        public bool IsCurrentSafe {
            get { return _mainThread != null && _mainThread == Thread.CurrentThread; }
        }

        public void CheckCurrent()
        {
            if (!IsCurrent)
                throw new InvalidOperationException("method must be called on Main Thread\r\n" + GetCallerName());
        }

        public readonly EventQueue EventQueue = new EventQueue();
        public readonly UserEventQueue UserEventQueue = new UserEventQueue();

        /// <summary>
        /// Off the main thread the action is enqueued under the tag for a later dispatch. On the
        /// main thread it runs synchronously, and any exception is logged with the tag rather than
        /// passed to the caller.
        /// </summary>
        public void DispatchOrEnqueue(string tag, Action action)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            var queue = EventQueue;
            if (queue == null)
                throw new InvalidOperationException("MainThreadEventQueue is not initialized");

            if (!IsCurrent)
            {
                queue.Enqueue(tag, action);
                return;
            }

            try
            {
                action();
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("{0}: action thrown exception - {1}", tag, ex.Message), ex);
            }
        }

        /// <summary>
        /// A second call throws, so the main thread can be recorded only once.
        /// </summary>
        public void InitOnMainThread()
        {
            if (_mainThread != null)
                throw new InvalidOperationException("MainThreadId is already set");

            _mainThread = Thread.CurrentThread;
        }

        /// <summary>
        /// Must run on the main thread. Returns the UserEventQueue result, or true when that queue
        /// is null; EventQueue.Dispatch has no result.
        /// </summary>
        public bool TryDispatchEventQueuesOnMainThread()
        {
            CheckCurrent();

            if (EventQueue != null)
                EventQueue.Dispatch();

            return UserEventQueue == null || UserEventQueue.TryDispatch();
        }

        /// <summary>
        /// NoInlining keeps the frame count fixed. StackTrace(1) skips this method and GetFrame(1)
        /// skips its caller, so when CheckCurrent calls it the name is that of the method that
        /// called CheckCurrent. The line is 0 without debug symbols, and any failure yields a fixed
        /// text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCallerName()
        {
            try
            {
                var st = new StackTrace(1, true);
                var sf = st.GetFrame(1);
                var mb = sf.GetMethod();
                return string.Format("{0}.{1}(), line {2}", mb.DeclaringType.Name, mb.Name, sf.GetFileLineNumber());
            }
            catch
            {
                return "<stack trace failed>";
            }
        }
    }
}
