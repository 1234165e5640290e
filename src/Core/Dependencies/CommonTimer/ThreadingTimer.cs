/*
 * Wraps one System.Threading.Timer so that it can be used through ITimer. Each constructor and
 * Change overload forwards directly, so range checks and exceptions come from the .NET timer, and
 * callbacks run on thread-pool threads.
 */
using System;

namespace Assets.Core.Dependencies.CommonTimer
{
    public class ThreadingTimer : IDisposable, ITimer
    {
        /// <summary>
        /// Public so that callers can reach the underlying timer; it is assigned once, in whichever
        /// constructor runs.
        /// </summary>
        public readonly System.Threading.Timer Timer;

        public ThreadingTimer(System.Threading.TimerCallback callback, object state, int dueTime, int period)
        {
            Timer = new System.Threading.Timer(callback, state, dueTime, period);
        }
        public ThreadingTimer(System.Threading.TimerCallback callback, object state, long dueTime, long period)
        {
            Timer = new System.Threading.Timer(callback, state, dueTime, period);
        }
        public ThreadingTimer(System.Threading.TimerCallback callback, object state, TimeSpan dueTime, TimeSpan period)
        {
            Timer = new System.Threading.Timer(callback, state, dueTime, period);
        }
        public ThreadingTimer(System.Threading.TimerCallback callback, object state, uint dueTime, uint period)
        {
            Timer = new System.Threading.Timer(callback, state, dueTime, period);
        }
        public ThreadingTimer(System.Threading.TimerCallback callback)
        {
            // With only a callback, the .NET timer starts disabled, with infinite due time and
            // period, and passes itself as the state argument.
            Timer = new System.Threading.Timer(callback);
        }

        public bool Change(int dueTime, int period)
        {
            return Timer.Change(dueTime, period);
        }

        public bool Change(TimeSpan dueTime, TimeSpan period)
        {
            return Timer.Change(dueTime, period);
        }

        public bool Change(uint dueTime, uint period)
        {
            return Timer.Change(dueTime, period);
        }

        public bool Change(long dueTime, long period)
        {
            return Timer.Change(dueTime, period);
        }

        /// <summary>
        /// After this, calling Change on the wrapped timer throws ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            Timer.Dispose();
        }
    }
}
