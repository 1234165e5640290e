/*
 * Disposable timer whose four Change overloads share the parameter types of
 * System.Threading.Timer.Change, each returning bool.
 */
using System;

namespace Assets.Core.Dependencies.CommonTimer
{
    public interface ITimer : IDisposable
    {
        bool Change(int dueTime, int period);
        bool Change(TimeSpan dueTime, TimeSpan period);
        bool Change(uint dueTime, uint period);
        bool Change(long dueTime, long period);
    }
}
