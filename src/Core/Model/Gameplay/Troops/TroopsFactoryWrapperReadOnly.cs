/*
 * Read-only queries over a user's troop factory: orders queued, in progress and completed,
 * filtered by troop group through the static type table. It also answers whether a group can be
 * ordered, using the buying rules, and the largest order size for a type. Time-left, start-time
 * and progress figures are computed per order. When the claimed-orders feature flag is on, these
 * use the order's own construction info. Otherwise they are rebuilt from the per-unit construction
 * length and the pending and total counts. The data objects are taken from the user in the
 * constructor and shared with the mutating subclass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Common.Events;

namespace Assets.Core.Model.Gameplay.Troops
{
    public abstract class TroopsFactoryWrapperReadOnly
    {
        protected readonly UserWrapper User;
        protected readonly TroopsFactory FactoryData;
        protected readonly UserTroopsData TroopsData;
        protected readonly ConstructionData ConstructionData;

        /// <summary>
        /// TroopsOrder.Update enqueues the order here when its counts or FinishAll flag change.
        /// </summary>
        public readonly UserEvent<TroopsOrder> OnTroopsOrderChanged = new UserEvent<TroopsOrder>("TroopsFactory.OnTroopsOrderChanged");
        
        protected TroopsFactoryWrapperReadOnly(User user, UserWrapper userWrapper)
        {
            TroopsData = user.GameData.TroopsData.MustBeUpdatable();
            FactoryData = user.GameData.TroopsData.TroopsFactory.MustBeUpdatable();
            ConstructionData = user.GameData.ConstructionData.MustBeUpdatable();
            User = userWrapper;
        }

        #region props

        /// <summary>
        /// AsReadOnly wraps the live list, so callers see later changes but cannot add or remove
        /// through it.
        /// </summary>
        public IEnumerable<TroopsOrder> Orders
        {
            get { return FactoryData.Orders.AsReadOnly(); }
        }

        public IEnumerable<TroopsOrder> CompletedOrders
        {
            get { return FactoryData.CompletedOrders.AsReadOnly(); }
        }

        #endregion props

        #region methods

        public TroopsOrder GetOrder(long id)
        {
            // Returns null when no order has that id.
            return FactoryData.Orders.FirstOrDefault(order => order.Id == id);
        }

        public TroopsOrder GetFirstOrder(TroopsGroupId id)
        {
            // The list order of Orders defines which order counts as first and which as last for a
            // group.
            return FactoryData.Orders.FirstOrDefault(order => StaticData.GetObjectType(order.TypeId).TroopsInfo.GroupId == id);
        }

        public TroopsOrder GetLastOrder(TroopsGroupId id)
        {
            return FactoryData.Orders.LastOrDefault(order => StaticData.GetObjectType(order.TypeId).TroopsInfo.GroupId == id);
        }

        public bool CompletedOrderExist(TroopsGroupId id)
        {
            return FactoryData.CompletedOrders.Exists(o => StaticData.GetObjectType(o.TypeId).TroopsInfo.GroupId == id);
        }

        public TroopsOrder[] GetOrders(TroopsGroupId id)
        {
            return FactoryData.Orders.Where(order => StaticData.GetObjectType(order.TypeId).TroopsInfo.GroupId == id).ToArray();
        }

        public TroopsOrder[] GetOrdersInProgress()
        {
            // An order counts as in progress as soon as its construction start time is set.
            return FactoryData.Orders.Where( troopsOrder => troopsOrder.ConstructionInfo.ConstructionStartTime.HasValue ).ToArray();
        }

        /// <summary>
        /// get first completed and not claimed of specified group
        /// </summary>
        /// <param name="id"> specified group</param>
        /// <returns></returns>
        public TroopsOrder GetCompleteOrder(TroopsGroupId id)
        {
            return FactoryData.CompletedOrders.FirstOrDefault(order => StaticData.GetObjectType(order.TypeId).TroopsInfo.GroupId == id);
        }



        public TroopsOrder GetCurrentOrder(TroopsGroupId id)
        {
            // A completed, unclaimed order takes precedence over the first queued one of the same
            // group.
            return GetCompleteOrder(id) ?? GetFirstOrder(id);
        }

        public IEnumerable<TroopsOrder> GetAllOrders(TroopsGroupId id)
        {
            // TroopsOrder does not override Equals, so Union drops an order only when the same
            // instance is in both lists.
            return FactoryData.Orders.Union(FactoryData.CompletedOrders).Where(order => StaticData.GetObjectType(order.TypeId).TroopsInfo.GroupId == id);
        }

        /// <summary>
        /// Specific type ids are checked before the group rules, so their caps win over the group
        /// cap.
        /// </summary>
        public static long GetMaxOrderSize(SceneObjectType sot)
        {
            //  Depot Limitation 
            if (sot.Id == 45 || sot.Id == 49 || sot.Id == 84)
                return 50;

            //  Convoys Limitation 
            if (sot.Id == 46 || sot.Id == 50 || sot.Id == 85)
                return 50;

            //  Tanker Limitation 
            if (sot.Id == 47 || sot.Id == 51 || sot.Id == 86)
                return 25;

            //  Ambulances
            if (sot.Id == 48 || sot.Id == 52 || sot.Id == 87)
                return 10;

            // shuttle Limitation
            if (sot.Id == 9003 || sot.Id == 9004  )
                return 8;
            
            // Groups not listed have no practical cap (long.MaxValue).
            switch (sot.TroopsInfo.GroupId)
            {
                case TroopsGroupId.Infantry:
                case TroopsGroupId.Infantry2:
                    return 100;
                case TroopsGroupId.Armoured:
                case TroopsGroupId.Armoured2:
                    return 25;
                case TroopsGroupId.Artillery:
                case TroopsGroupId.Artillery2:
                    return 10;
                case TroopsGroupId.Aerospace:
                case TroopsGroupId.Aerospace2:
                    // In the aerospace groups recon kinds allow 25 per order, all other kinds 5.
                    return sot.TroopsInfo.KindId != TroopsKindId.Recon ? 5 : 25;
                
                default:
                    return long.MaxValue;
            }
        }

        /// <summary>
        /// To tell whether it is have finished order
        /// </summary>
        /// <param name="id">The kind of ordet</param>
        /// <returns>Is it have finished order</returns>
        public bool IsOrderCompleted(TroopsGroupId id)
        {

          
            // Uses IsCorrectOrder, which tolerates null orders and types without troop info.
            return !CompletedOrders.IsNullOrEmpty() &&
                    CompletedOrders.Any(x=> IsCorrectOrder(x, id));
        }

        /// <summary>
        /// Is enough resources to order
        /// </summary>
        /// <param name="user">User writer</param>
        /// <param name="id">The kind of order</param>
        /// <returns></returns>
        public bool IsOrderEnabled(UserReadGuard user, TroopsGroupId id)
        {
            var troopsType = GetTrooperType(id);
            // Groups without a representative type in GetTrooperType are never orderable.
            if (troopsType == null)
                return false;
            var missingObjects = user.Buying.GetBuyingObject(troopsType).Buyable.MissingObjects;
            // The group is orderable only when the buying rules report no missing prerequisite
            // objects.
            return missingObjects.IsNullOrEmpty();
        }
        /// <summary>
        ///  Missing object builds
        /// </summary>
        /// <param name="user">User writer</param>
        /// <param name="groupId">The kind of order</param>
        /// <returns></returns>
        public List<SceneObjectType> GetMissingObjects(UserReadGuard user, TroopsGroupId groupId)
        {
            var type = GetTrooperType(groupId);
            if (type == null)
                return null;
            var troopsObj = user.Buying.GetBuyingObject(type);
            // Returns null, not an empty list, when nothing is missing or the buying object is
            // absent.
            if (troopsObj == null ||troopsObj.Buyable.MissingObjects.IsNullOrEmpty())
                return null;
            List<SceneObjectType>  missingObjects = new List<SceneObjectType>();
            foreach (RequiredObject currentkey in troopsObj.Buyable.MissingObjects)
            {
                missingObjects.Add(StaticData.GetObjectType(currentkey.TypeId));
            }
            return missingObjects;
        }

     

        private static bool IsCorrectOrder(TroopsOrder order, TroopsGroupId id)
        {
            if (order == null)
                return false;
            var troopsType = StaticData.GetObjectType(order.TypeId);
            return troopsType!=null && troopsType.TroopsInfo!=null && troopsType.TroopsInfo.GroupId==id;
        }

        /// <summary>
        ///  Transfer TroopsGroupId into SceneObjectType
        /// </summary>
        /// <param name="groupId">The kind of order</param>
        /// <returns></returns>
        private static SceneObjectType GetTrooperType(TroopsGroupId groupId)
        {
            // Maps a group to the single type used for prerequisite checks; Armoured2, Artillery2
            // and Aerospace2 have no mapping and yield null.
            TroopsTypeId troopsTypeId;
            switch (groupId)
            {
                case TroopsGroupId.Infantry:
                    troopsTypeId = TroopsTypeId.InfantryUnit1;
                    break;
                case TroopsGroupId.Armoured:
                    troopsTypeId = TroopsTypeId.ArmoredUnit1;
                    break;
                case TroopsGroupId.Artillery:
                    troopsTypeId = TroopsTypeId.ArtilleryUnit1;
                    break;
                case TroopsGroupId.Infantry2:
                    troopsTypeId = TroopsTypeId.AirUnit1;
                    break;
                case TroopsGroupId.Aerospace:
                    troopsTypeId = TroopsTypeId.AirUnit5;
                    break;
                default:
                    return null;
            }
            return StaticData.GetObjectType((int) troopsTypeId);
        }

        public TimeSpan? GetOrderTotalTimeLeft(TroopsOrder order, bool includeWaiting = false)
        {
            if (order == null)
                return null;
            // With the feature on, the current unit's LeftTime is returned as is, even when null;
            // only includeWaiting with a null LeftTime falls through to the calculation below.
            if (AppModel.Settings.Features.Shop.ClaimedTroopsOrdersEnabled && (!includeWaiting || order.ConstructionInfo.LeftTime != null))
                return order.ConstructionInfo.LeftTime;
            var sot = StaticData.GetObjectType(order.TypeId);
            if (sot == null)
                return null;
            var constructionTicks = ConstructionData.GetConstructionTicks(order, ignoreFastTime: true);
            var constructionLength = TimeSpan.FromTicks(constructionTicks).TotalSeconds;
            // The variable counts units still waiting, excluding the one in progress: 5 pending
            // with LeftTime 30s and a 60s unit gives 4 × 60 + 30 = 270s; with LeftTime null it
            // gives 5 × 60 = 300s.
            var completed = order.PendingCount - (order.ConstructionInfo.LeftTime == null ? 0 : 1);
            var currentLeft = (order.ConstructionInfo.LeftTime == null ? 0 : order.ConstructionInfo.LeftTime.Value.TotalSeconds);
            return TimeSpan.FromSeconds(completed * constructionLength + currentLeft);
        }

        /// <summary>
        /// Orders with a null time left are skipped; on ties the earlier index wins. If every time
        /// is null, or all but the first are, the first order is returned.
        /// </summary>
        public TroopsOrder GetOrderWithMinimalTotalTimeLeft(TroopsOrder[] orders)
        {
            if (orders == null || orders.Length == 0)
                return null;
            var timeLefts = new TimeSpan?[orders.Length];
            for (int i = 0; i < orders.Length; ++i)
                timeLefts[i] = GetOrderTotalTimeLeft(orders[i]);
            int minTimeOrderIndex = 0;
            TimeSpan? minTimeOrderLeft = timeLefts[0];
            for (int i = 1; i < timeLefts.Length; ++i)
            {
                if (timeLefts[i] == null)
                    continue;
                if (minTimeOrderLeft != null && timeLefts[i].Value >= minTimeOrderLeft.Value)
                    continue;
                minTimeOrderIndex = i;
                minTimeOrderLeft = timeLefts[i];
            }
            return orders[minTimeOrderIndex];
        }

        public TimeSpan? GetFirstOrderTotalTimeLeft(TroopsGroupId id)
        {
            return GetOrderTotalTimeLeft(GetFirstOrder(id));
        }

        public DateTime? GetOrderTotalStartTime(TroopsOrder order)
        {
            // An order whose current unit has no LeftTime has no start time here, in either mode.
            if (order == null || order.ConstructionInfo.LeftTime == null)
                return null;
            if (AppModel.Settings.Features.Shop.ClaimedTroopsOrdersEnabled)
                return order.ConstructionInfo.ConstructionStartTime;

            var sot = StaticData.GetObjectType(order.TypeId);
            if (sot == null)
                return null;
            var constructionTicks = ConstructionData.GetConstructionTicks(order, ignoreFastTime: true);
            var constructionLength = TimeSpan.FromTicks(constructionTicks).TotalSeconds;
            // Start time is the current normalization time minus finished units and the elapsed
            // part of the current unit: total 5, pending 3, 60s per unit, 20s left gives now − (2
            // × 60 + 40) = now − 160s.
            var completed = order.TotalCount - order.PendingCount;
            var currentLeft = constructionLength - order.ConstructionInfo.LeftTime.Value.TotalSeconds;
            return UserReadGuard.Current.Normalization.Time - TimeSpan.FromSeconds(completed * constructionLength + currentLeft);
        }

        public int? GetOrderTotalProgress(TroopsOrder order)
        {
            if (order == null)
                return null;

            if (AppModel.Settings.Features.Shop.ClaimedTroopsOrdersEnabled)
                return order.ConstructionInfo.Progress;

            var currentTime = UserReadGuard.Current.Normalization.Time;
            var startTime = GetOrderTotalStartTime(order);
            // The finish time is built from the same time-left calculation, so start and finish
            // share one timeline.
            var finishTime = GetOrderTotalTimeLeft(order) != null ? (DateTime?)currentTime + GetOrderTotalTimeLeft(order) : null;
            if (finishTime == null || startTime == null)
                return null;
            var totalSeconds = (finishTime - currentTime).Value.TotalSeconds;
            var startSeconds = (finishTime - startTime).Value.TotalSeconds;
            // The percentage is elapsed over total span, truncated: 140s left of a 300s span gives
            // 100 × (1 − 140/300) = 53.
            return (int)(100 * (1 - totalSeconds / startSeconds));
        }

        /// <summary>
        /// Sums time left over the group's queued orders; orders with no time left add nothing, and
        /// an empty group gives zero.
        /// </summary>
        public TimeSpan GetGroupQueueTime(TroopsGroupId groupId)
        {
            var groupTimeQueue = new TimeSpan();
            var troopsOrders = GetOrders(groupId);
            foreach (var troopsOrder in troopsOrders)
            {
                var timeLeft = GetOrderTotalTimeLeft(troopsOrder);
                if (timeLeft != null)
                    groupTimeQueue += timeLeft.Value;
            }
            return groupTimeQueue;
        }
        #endregion methods
    }
}
