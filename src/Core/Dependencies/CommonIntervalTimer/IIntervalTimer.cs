/*
 * Contract for a disposable repeating timer: set Interval and Callback, then start or stop it.
 */
using System;

namespace Assets.Core.Dependencies.CommonIntervalTimer
{
    public interface IIntervalTimer : IDisposable
    {
        int Interval { get; set; }
        Action Callback { get; set; }
        void StartTimer();
        void StopTimer();
    }
}
