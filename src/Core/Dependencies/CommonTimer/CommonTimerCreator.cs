/*
 * Every overload builds a ThreadingTimer around System.Threading.Timer and passes the arguments
 * through unchanged, so callbacks run on thread-pool threads. None of these overloads returns the
 * queue-based CaroutineTimer. The one-argument form gives a timer that stays idle until Change is
 * called.
 */
using System;
using System.Threading;

namespace Assets.Core.Dependencies.CommonTimer
{
    public static class CommonTimerCreator
    {
        public static ITimer Create(TimerCallback callback, object state, int dueTime, int period)
        {
            return new ThreadingTimer(callback, state, dueTime, period);
        }

        public static ITimer Create(TimerCallback callback, object state, long dueTime, long period)
        {
            return new ThreadingTimer(callback, state, dueTime, period);
        }

        public static ITimer Create(TimerCallback callback, object state, TimeSpan dueTime, TimeSpan period)
        {
            return new ThreadingTimer(callback, state, dueTime, period);
        }

        public static ITimer Create(TimerCallback callback, object state, uint dueTime, uint period)
        {
            return new ThreadingTimer(callback, state, dueTime, period);
        }

        public static ITimer Create(TimerCallback callback)
        {
            return new ThreadingTimer(callback);
        }
    }
}
