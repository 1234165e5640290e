/*
 * Holds one client event for the trigger system: the user, the event type and, for some types, a
 * worker count or a gold amount. TriggerManager creates these and queues them for
 * SendTriggerEventsCmd.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Triggers.Data
{
    public class TriggerEvent
    {
        [JsonAttribute("u")]
        public long UserId;

        [JsonAttribute("e")]
        public TriggerEventType EventType;

        [JsonAttribute("w")]
        public int? WorkersCount;

        [JsonAttribute("g")]
        public double? GoldMoney;

        public TriggerEvent(long userId, TriggerEventType type, int? workersCount = null, double? goldMoney = null)
        {
            UserId = userId;
            EventType = type;
            WorkersCount = workersCount;
            GoldMoney = goldMoney;
        }
    }
}
