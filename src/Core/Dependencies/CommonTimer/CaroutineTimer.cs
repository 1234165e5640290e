/*
 * Offers System.Threading.Timer-style constructors and Change overloads, but leaves scheduling to
 * the shared TimerQueue singleton, which reads DueTime and Period and calls Execute to run the
 * callback with its state. Every path goes through Init or ChangeInternal. These check both times,
 * store them, and queue the timer only when dueTime is not Timeout.Infinite (-1). Dispose takes
 * the timer out of the queue.
 */
using System;
using System.Threading;
using Assets.Core.Dependencies.CommonTimer.TimerQueue;

namespace Assets.Core.Dependencies.CommonTimer
{
    public class CaroutineTimer : IDisposable, ITimer, TimerQueue.ITimerQueueItem
    {
        /// <summary>
        /// Upper bound for both times. Any value above it or below -1 is rejected, so uint.MaxValue
        /// passed to the uint overloads throws.
        /// </summary>
        private const uint MaxSupportedTimeout = 0xfffffffe;
        private TimerCallback _callback;
        private object _state;

        private long _dueTime;
        private long _period;

        public CaroutineTimer(TimerCallback callback, object state, int dueTime, int period)
        {
            Init(callback, state, dueTime, period);
        }

        public CaroutineTimer(TimerCallback callback, object state, long dueTime, long period)
        {
            Init(callback, state, dueTime, period);
        }

        public CaroutineTimer(TimerCallback callback, object state, uint dueTime, uint period)
        {
            Init(callback, state, dueTime, period);
        }

        public CaroutineTimer(TimerCallback callback, object state, TimeSpan dueTime, TimeSpan period)
        {
            Init(callback, state, ToLong(dueTime), ToLong(period));
        }

        /// <summary>
        /// Both times start at -1, so the timer is not queued until Change supplies a finite due
        /// time.
        /// </summary>
        public CaroutineTimer(TimerCallback callback)
        {
            Init(callback, null, -1, -1);
        }

        void TimerQueue.ITimerQueueItem.Execute()
        {
            _callback(_state);
        }

        private void Init(TimerCallback callback, object state, long dueTime, long period)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            // The checks run before any field is set, so a rejected call leaves nothing stored and
            // nothing queued.
            if (dueTime < -1 || dueTime > MaxSupportedTimeout)
            {
                throw new ArgumentOutOfRangeException("dueTime");
            }

            if (period < -1 || period > MaxSupportedTimeout)
            {
                throw new ArgumentOutOfRangeException("period");
            }

            _callback = callback;
            _state = state;

            _dueTime = dueTime;
            _period = period;

            if (dueTime != Timeout.Infinite)
            {
                TimerQueue.TimerQueue.Instance.Add(this);
            }
        }

        public long DueTime
        {
            get { return _dueTime; }
        }

        public long Period
        {
            get { return _period; }
        }

        public void Dispose()
        {
            TimerQueue.TimerQueue.Instance.Remove(this);
        }

        public bool Change(int dueTime, int period)
        {
            return ChangeInternal(dueTime, period);
        }

        public bool Change(TimeSpan dueTime, TimeSpan period)
        {
            return ChangeInternal((long)dueTime.TotalMilliseconds, (long)period.TotalMilliseconds);
        }

        public bool Change(uint dueTime, uint period)
        {
            return ChangeInternal(dueTime, period);
        }

        public bool Change(long dueTime, long period)
        {
            return ChangeInternal(dueTime, period);
        }

        private bool ChangeInternal(long dueTime, long period)
        {
            if (dueTime < Timeout.Infinite || dueTime > MaxSupportedTimeout)
            {
                throw new ArgumentOutOfRangeException("dueTime");
            }

            if (period < Timeout.Infinite || period > MaxSupportedTimeout)
            {
                throw new ArgumentOutOfRangeException("period");
            }

            _dueTime = dueTime;
            _period = period;

            // Because the timer is removed before it is re-added, a Change to -1 leaves it out of
            // the queue. The result is always true, since bad input throws instead of returning
            // false.
            TimerQueue.TimerQueue.Instance.Remove(this);
            if (_dueTime != Timeout.Infinite)
            {
                TimerQueue.TimerQueue.Instance.Add(this);
            }

            return true;
        }

        /// <summary>
        /// Truncates fractional milliseconds, so 2.9 ms becomes 2, while a TimeSpan of -1 ms maps
        /// to -1, the infinite value.
        /// </summary>
        private static long ToLong(TimeSpan time)
        {
            return (long)time.TotalMilliseconds;
        }
    }
}
