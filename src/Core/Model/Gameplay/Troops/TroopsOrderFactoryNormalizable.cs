/*
 * Normalization hook for the troop factory: it scans the orders for the earliest one finished by a
 * given time. It wraps that order and its finish time in a troops-finished event, or returns null
 * when none is due.
 */
using Assets.Core.Model.Gameplay.Normalization;
using System;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Troops
{
    public class TroopsOrderFactoryNormalizable : INormalizable
    {
        public INEvent GetNextEvent(UserEditGuard user, DateTime time)
        {
            TroopsOrder troopsOrder = GetNextFinishedOrder(user, ref time);
            return troopsOrder != null ? (INEvent)new NEventTroopsFinished(troopsOrder, time) : null;
        }

        /// <summary>
        /// Each due order lowers time to its own finish time, so the result is the earliest due
        /// order; on equal times the later order in the list wins.
        /// </summary>
        private TroopsOrder GetNextFinishedOrder(UserEditGuard user, ref DateTime time)
        {
            TroopsOrder result = null;
            foreach (TroopsOrder order in user.Troops.Factory.Orders)
            {
                DateTime? finishTime;
                // A boost normalization time, when set, is used instead of the construction finish
                // time.
                finishTime = order.BoostNormalizationTime ?? order.ConstructionInfo.ConstructionFinishTime;
                if (finishTime == null || finishTime > time)
                    continue;
                result = order;
                time = finishTime.Value;
            }
            return result;
        }
    }
}
