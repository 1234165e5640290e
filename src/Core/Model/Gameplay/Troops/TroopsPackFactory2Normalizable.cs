/*
 * Finds the earliest troop order that has finished at or before a given time. It reports that
 * order as a NEventTroopsPack2Finished stamped with the order's finish time, or returns null when
 * none has finished.
 */
using System;
using Assets.Core.Model.Gameplay.Normalization;

namespace Assets.Core.Model.Gameplay.Troops
{
    public class TroopsPackFactory2Normalizable : INormalizable
    {
        public INEvent GetNextEvent(UserEditGuard user, DateTime time)
        {
            var orderFinished = GetNextFinishedOrder(user, ref time);

            return orderFinished != null
                ? new NEventTroopsPack2Finished(orderFinished, time)
                : null;
        }

        private TroopsOrder GetNextFinishedOrder(UserEditGuard user, ref DateTime time)
        {
            TroopsOrder result = null;

            foreach(var order in user.Troops.Factory.Orders)
            {
                // A boost normalization time, when set, takes priority over the construction
                // finish time.
                var orderFinishTime = order.BoostNormalizationTime ?? order.ConstructionInfo.ConstructionFinishTime;
                if (orderFinishTime == null || orderFinishTime == null || orderFinishTime.Value > time)
                {
                    continue;
                }
                result = order;
                // Narrowing time to each match makes the earliest finish win. With time 10 and
                // orders at 8, 5 and 9, the 5 order is chosen, and on a tie the later order in the
                // list wins.
                time = orderFinishTime.Value;
            }

            return result;
        }
    }
}
