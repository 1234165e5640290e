/*
 * Entry for a timer queue, exposing due time, period and the action to Execute.
 */
namespace Assets.Core.Dependencies.CommonTimer.TimerQueue
{
    public interface ITimerQueueItem
    {
        long DueTime { get; }
        long Period { get; }
        void Execute();
    }
}
