/*
 * Dispatch takes a TimeSpan limit and reports its outcome as a bool.
 */
using System;

namespace Assets.Core.Dependencies.Threads
{
    public interface IPostponeEvents
    {
        bool Dispatch(TimeSpan timeLimit);
    }
}
