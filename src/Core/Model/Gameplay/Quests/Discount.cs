/*
 * Builds a discount from a global event, taking its static discount value and its date filter; a
 * missing start or end date leaves that side of the window open.
 */
using System;

namespace Assets.Core.Model.Gameplay.Quests
{
    public class Discount
    {
        public readonly double Value;
        public readonly DateTime StartTime;
        public readonly DateTime ExpirationTime;
        public readonly GlobalEvent Event;

        public Discount(GlobalEvent discountEvent)
        {
            Event = discountEvent;
            Value = discountEvent.GlobalEventStaticDiscountData.DiscountValue;
            // DateTime.MinValue and MaxValue stand in for no start and no end, so range checks
            // need no null handling.
            StartTime = discountEvent.DateFilter.DateFrom ?? DateTime.MinValue;
            ExpirationTime = discountEvent.DateFilter.DateTo ?? DateTime.MaxValue;
        }
    }
}
