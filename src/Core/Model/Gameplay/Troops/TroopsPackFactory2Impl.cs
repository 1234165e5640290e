/*
 * Manages a user's troop production orders: it splits a requested count into orders capped per
 * troop group, removes and claims them, and starts the next queued order. AddOrder first tops up
 * the group's last unfinished order of the same type, then opens new orders. Only the first new
 * order gets a construction period, and only when the group had no started or completed order.
 * ClaimOrder moves finished units into the user's troops and updates quests and stats, and the two
 * Undo methods reverse ClaimOrder and StartNextOrder. Each change to an order is queued on
 * OnTroopsOrderChanged.
 */
using System;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Troops
{
    public class TroopsPackFactory2Impl : ITroopsFactoryImpl
    {
        private readonly UserGameData _gameData;
        private readonly UserWrapper _user;

        public TroopsPackFactory2Impl(User user, UserWrapper userWrapper)
        {
            // Order ids and construction periods are written to this game data, while order lists
            // and troop counts are reached through the user wrapper.
            _gameData = user.GameData.MustBeUpdatable();
            _user = userWrapper;
        }

        public bool AddOrder(SceneObjectType sot, long count, DateTime time)
        {
            bool acceleatorNeeded = false;
            // A group with no queue limit entry yields 0 here. Without the throw, each pass would
            // add 0 and the loop below would never end.
            var maxOrderSize = GetMaxOrderSize(sot);

            if (maxOrderSize <= 0)
            {
                throw new InvalidOperationException("Max size should be bigger than zero");
            }

            var troopsFactoryData = _gameData.TroopsData.TroopsFactory;
            var troopsFactory = _user.Troops.Factory;

            // A period is started only when the group's queue is idle. Otherwise new orders are
            // left unstarted behind the running one.
            var isPeriodNeeded = !(troopsFactory.StartedOrderExist(sot.TroopsInfo.GroupId) || (troopsFactory.CompletedOrderExist(sot.TroopsInfo.GroupId)));
            
            while (count > 0)
            {
                var order = troopsFactory.GetLastNotCompletedOrder(sot.TroopsInfo.GroupId);
                long added;

                // Example: with a limit of 10, a last order of the same type holding 7, and a
                // count of 5, this branch adds 3. The next pass opens a new order of 2.
                if (order != null && order.TypeId == sot.Id && order.TotalCount < maxOrderSize)
                {
                    added = Math.Min(maxOrderSize - order.TotalCount, count);

                    order.TotalCount += added;
                    order.PendingCount += added;

                    troopsFactory.OnTroopsOrderChanged.Enqueue(order);
                }
                else
                {
                    added = Math.Min(maxOrderSize, count);

                    // The pre-increment stores the bumped counter back in game data and uses it as
                    // the new order's id.
                    order = new TroopsOrder(++troopsFactoryData.NextOrderId, sot.Id, added)
                    {
                        ConstructionInfo = new ConstructionObjInfo(),
                    };

                    if (isPeriodNeeded)
                    {
                        _gameData.ConstructionData.SetConstructionPeriod(order, time, false);
                        acceleatorNeeded = true;

                        // Cleared so that later orders made in the same call queue without a
                        // period.
                        isPeriodNeeded = false;
                    }
                    
                    troopsFactory.Orders.Add(order);
                    troopsFactory.OnTroopsOrderChanged.Enqueue(order);
                }

                count -= added;
            }

            // True only if this call started a construction period on a new order.
            return acceleatorNeeded;
        }

        public void RemoveOrder(SceneObjectType sot, long count)
        {
            // Removes from the group's last order backwards. If the orders run out first, the loop
            // stops without error, so asking for more than is queued is allowed.
            while (count > 0)
            {
                var order = _user.Troops.Factory.GetLastOrder(sot.TroopsInfo.GroupId);
                if (order == null)
                {
                    break;
                }

                var deleted = Math.Min(order.TotalCount, count);

                // The type check happens before any count changes. Only troops of the type at the
                // tail of the group's queue can be removed.
                if (order.TypeId != sot.Id)
                {
                    throw new ClientLogicException("Can't remove order from factory /r/n Troops type id = {0} /r/n Count = {1}", sot.Id, count);
                }

                order.TotalCount -= deleted;
                order.PendingCount -= deleted;

                // An emptied order leaves the list but is still queued as changed below, so
                // listeners learn of the removal.
                if (order.TotalCount == 0)
                {
                    _user.Troops.Factory.Orders.Remove(order);
                }

                count -= deleted;
                _user.Troops.Factory.OnTroopsOrderChanged.Enqueue(order);
            }
        }

        public void MarkFast(SceneObjectType sot) {}

        public TroopsOrder ClaimOrder(long orderId, out long addedCount)
        {
            int idx = _user.Troops.Factory.Orders.FindIndex(o => o.Id == orderId);
            if (idx < 0)
            {
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Order not found");
            }

            var order = _user.Troops.Factory.Orders[idx];
            // Finished units are TotalCount minus PendingCount. For example, 10 total with 4
            // pending claims 6 and leaves the order with 4.
            var count = order.TotalCount - order.PendingCount;
            if (count <= 0)
            {
                throw new ClientLogicException(ErrorCode.Generic_ObjectNotFound, "Completed troops not found");
            }

            var sot = StaticData.GetObjectType(order.TypeId);

            _user.Troops.Factory.AddTroops(sot, count);
            // PendingCount stays as it was, so after a claim TotalCount equals PendingCount.
            order.TotalCount -= count;

            if (order.TotalCount == 0)
            {
                _user.Troops.Factory.Orders.RemoveAt(idx);
            }

            QuestCompletionByTroops.TryComplete(UserEditGuard.Current, (TroopsTypeId)sot.Id, count);

            _user.Troops.Factory.OnTroopsOrderChanged.Enqueue(order);

            _user.Stats.TroopsBuilt(sot, count);

            addedCount = count;
            return order;
        }

        public void UndoClaimOrder(TroopsOrder order, long count)
        {
            var sot = StaticData.GetObjectType(order.TypeId);
            
            order.TotalCount += count;
            // TotalCount equal to count means the claim had emptied and removed the order, so it
            // is put back at the head of the list.
            if (order.TotalCount == count)
            {
                _user.Troops.Factory.Orders.Insert(0, order);
            }

            _user.Troops.Factory.RemoveTroops(sot, count);
            _user.Troops.Factory.OnTroopsOrderChanged.Enqueue(order);
        }

        public TroopsOrder StartNextOrder(TroopsGroupId groupId)
        {
            var order = _user.Troops.Factory.GetFirstNotStartedOrder(groupId);
            if (order == null)
            {
                return null;
            }
            // The next order starts at the user's normalized time, not at the time the previous
            // order finished.
            var now = _user.Normalization.Time;
            _gameData.ConstructionData.SetConstructionPeriod(order, now, false);

            return order;
        }

        public void UndoStartNextOrder(TroopsOrder order)
        {
            // Clearing both times returns the order to the not-started state that
            // GetFirstNotStartedOrder looks for.
            order.ConstructionInfo.ConstructionStartTime = null;
            order.ConstructionInfo.ConstructionFinishTime = null;
        }

        public long GetMaxOrderSize(SceneObjectType sot)
        {
            var troopsGroupId = sot.TroopsInfo.GroupId;
            long result;
            // A missing group entry leaves result at its default of 0, which AddOrder rejects.
            _gameData.ConstructionData.TroopsQueueCountLimit.TryGetValue((int)troopsGroupId, out result);
            return result;
        }
    }
}
