/*
 * Calls Callback on a dedicated background thread, waiting Interval milliseconds between calls; a
 * ManualResetEvent tells the thread to stop.
 */
using System;
using System.Threading;

namespace Assets.Core.Dependencies.CommonIntervalTimer
{
    public class ThreadingIntervalTimer : IDisposable, IIntervalTimer
    {
        public ThreadingIntervalTimer()
        {
            _eventStop = new ManualResetEvent(false);
        }

        private ManualResetEvent _eventStop;
        private Thread _thread;

        public int Interval { get; set; }
        public Action Callback { get; set; }

        public void StartTimer()
        {
            var oldThread = _thread;
            // When StartTimer is called from inside the callback, the join is skipped, because the
            // old thread would otherwise wait on itself.
            if (oldThread != null && oldThread != Thread.CurrentThread)
            {
                _eventStop.Set();
                oldThread.Join();
            }
            _eventStop.Reset();
            _thread = new Thread(ThreadProc)
            {
                IsBackground = true
            };
            _thread.Start();
        }

        public void StopTimer()
        {
            _eventStop.Set();
        }

        private void ThreadProc()
        {
            // The callback runs before the first wait. WaitOne returns true once StopTimer or
            // Dispose sets the event, which ends the loop, and returns false on timeout, which
            // runs the loop again.
            do
            {
                Callback();
            } while (!_eventStop.WaitOne(Interval));
        }

        public void Dispose()
        {
            var eventStop = _eventStop;
            var thread = _thread;

            if (eventStop == null || thread == null)
            {
                return;
            }

            eventStop.Set();
            thread.Join();
            _eventStop = null;
            _thread = null;
        }
    }
}
