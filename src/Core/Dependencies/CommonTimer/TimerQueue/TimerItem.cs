/*
 * Pairs a queued item with the start time it was given. LastTick starts at -1 and is the only
 * field that can change.
 */
using Assets.Core.Dependencies.CommonTimer.TimerQueue;

namespace Assets.Core.Dependencies.CommonTimer.TimerQueue
{
    public class TimerItem
    {
        public readonly long StartTime;
        public readonly ITimerQueueItem Item;

        public long LastTick;

        public TimerItem(long startTime, ITimerQueueItem item)
        {
            StartTime= startTime;
            LastTick = -1;
            Item = item;
        }
    }
}
