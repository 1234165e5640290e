/*
 * Holds troop order state (the next order id, pending orders and completed orders) and merges a
 * newer copy into itself, raising the side effects tied to order changes. CalcHash gives a digest
 * of the same three fields.
 */
using System.Collections.Generic;
using Json;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;

namespace Assets.Core.Model.Gameplay.Troops
{
    public class TroopsFactory : IUpdatable<TroopsFactory>
    {
        [JsonAttribute("i")]
        public long NextOrderId;
        [JsonAttribute("o")]
        public List<TroopsOrder> Orders;
        [JsonAttribute("c")]
        public List<TroopsOrder> CompletedOrders;

        /// <summary>
        /// Both lists are matched to their counterparts by Id through UpdatableUtils.UpdateAll. For
        /// Orders, the second callback only queues the order on OnTroopsOrderChanged. The third
        /// also posts a training-completed notification unless the order finished instantly, and
        /// cancels the local notification keyed by the order id cast to int before queuing.
        /// </summary>
        public void Update(UserEditGuard user, TroopsFactory other)
        {
            NextOrderId = other.NextOrderId;
            UpdatableUtils.UpdateAll(user, ref Orders, other.Orders,
                              (t, o) => t.Id == o.Id,
                              (u, order) =>
                              {
                                  u.Troops.Factory.OnTroopsOrderChanged.Enqueue(order);
                              },
                              (u, order) =>
                              {
                                  if (!order.ConstructionInfo.InstantFinish)
                                      u.Notifications.TrainingCompleted(order);
                                  AppModel.LocalNotifications.CancelTroops((int)order.Id);

                                  u.Troops.Factory.OnTroopsOrderChanged.Enqueue(order);
                              });
            UpdatableUtils.UpdateAll(user, ref CompletedOrders, other.CompletedOrders,
                              (t, o) => t.Id == o.Id, null, null);
        }

        public int CalcHash()
        {
            int hash = NextOrderId.GetHashCode();
            // Each field is folded in by multiplying by 397 and XOR-ing, so field order changes
            // the hash; a null list contributes 0.
            hash = (hash * 397) ^ (Orders == null ? 0 : UpdatableUtils.CalcHash(Orders, o => o.CalcHash()));
            hash = (hash * 397) ^ (CompletedOrders == null ? 0 : UpdatableUtils.CalcHash(CompletedOrders, o => o.CalcHash()));
            return hash;
        }
    }
}
