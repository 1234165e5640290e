using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common;
using Assets.Core.Model.Gameplay.Static;
using Json;

namespace Assets.Core.Model.Gameplay.Users.Data
{
    public class DailyResourceFlow
    {
        public DailyResourceFlow()
        {
        }

        public DailyResourceFlow(double resources, DateTime date)
        {
            Resources = resources;
            Date = date;
        }

        [JsonAttribute("r")]
        public double Resources;

        [JsonAttribute("d")]
        public DateTime Date;
    }

    /// <summary>
    /// Per-user ledger with one entry per calendar day. Entries are appended oldest first, and
    /// GetResources relies on that order.
    /// </summary>
    public class UserResourceFlow
    {
        [JsonAttribute("i")]
        public long UserId;

        [JsonAttribute("c")]
        public int ResourceCaravansSentToday;

        [JsonAttribute("x")]
        public List<DailyResourceFlow> DailyResourceFlows;

        /// <summary>
        /// Returns the net sum over the last period days, clamped to plus or minus limit, and
        /// mutates the list. Example: limit 100, in-window entries 80 and 50, one older entry of
        /// -20. The sum is 130; folding in -20 gives 110; with no older entries left, -10 is added
        /// to the oldest kept entry, giving 100.
        /// </summary>
        public double GetResources(DateTime time)
        {
            if (DailyResourceFlows == null) return 0;

            var period = StaticData.Current.KnownUsersData.UserResourceFlowLimitPeriodDays;
            var limit = StaticData.Current.KnownUsersData.UserResourcesFlowLimit;
            var resourceSum = 0d;
            var index = DailyResourceFlows.Count - 1;
            while (index >= 0)
            {
                var resourceFlow = DailyResourceFlows[index];
                // Compares whole days only. Scanning runs newest first, so the first entry outside
                // the window ends the scan.
                if ((time.Date - resourceFlow.Date).TotalDays >= period)
                {
                    break;
                }
                resourceSum += resourceFlow.Resources;
                index--;
            }

            // index is the newest out-of-window entry. Entries 0..index are dropped below, and
            // index+1 is the oldest kept entry that absorbs moved amounts.
            var drsCountToRemove = index;

            while (resourceSum < -limit || resourceSum > limit)
            {
                if (index >= 0)
                {
                    var curDrsResource = DailyResourceFlows[index--].Resources;
                    DailyResourceFlows[drsCountToRemove + 1].Resources += curDrsResource;
                    resourceSum += curDrsResource;
                }
                else
                {
                    var toMove = resourceSum < -limit ? -(limit + resourceSum) : limit - resourceSum;
                    DailyResourceFlows[drsCountToRemove + 1].Resources += toMove;
                    resourceSum += toMove;
                }
            }
            if (drsCountToRemove >= 0)
            {
                // Removal happens after the old amounts may have been folded into the kept entry.
                DailyResourceFlows.RemoveRange(0, drsCountToRemove + 1);
            }
            return resourceSum;
        }

        public void AddResources(DateTime time, double resources)
        {
            var drsToday = GetOrAddDailyResourceFlow(time);
            drsToday.Resources += resources;
        }

        /// <summary>
        /// Creates today's entry when the list is null, empty or ends on another day. Stored dates
        /// are always time.Date.
        /// </summary>
        DailyResourceFlow GetOrAddDailyResourceFlow(DateTime time)
        {
            if (DailyResourceFlows == null || DailyResourceFlows.Count == 0 || DailyResourceFlows.Last().Date != time.Date)
            {
                var flow = new DailyResourceFlow(0, time.Date);
                if (DailyResourceFlows == null)
                    DailyResourceFlows = new List<DailyResourceFlow>();
                DailyResourceFlows.Add(flow);
            }

            return DailyResourceFlows.Last();
        }
    }
}
