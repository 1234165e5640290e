/*
 * Disposable interval timer contract: set IntervalMs and Callback, then Start or Stop it.
 */
using System;

namespace Assets.Core.Dependencies.IntervalTimer
{
    public interface IIntervalTimer : IDisposable
    {
        int IntervalMs { get; set; }
        Action Callback { get; set; }
        void Start();
        void Stop();
    }
}
