/*
 * Mutating side of a user's troop factory. The constructor reads a shop feature flag once and
 * picks one of two order implementations. Every order operation (add, remove, claim, start and
 * their undos) is forwarded to that implementation. The live order lists are exposed directly.
 * Finished troops, whether added or removed, pass through one routine that splits the count
 * between the base troops and the bunker. The split depends on whether a bunker is active, an
 * auto-hide feature or effect, and a per-group percentage.
 */
using System;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Troops
{
    public class TroopsFactoryWrapper : TroopsFactoryWrapperReadOnly
    {
        /// <summary>
        /// Assigned only in the constructor, so toggling the feature flag later does not switch an
        /// existing wrapper to the other implementation.
        /// </summary>
        private readonly ITroopsFactoryImpl _troopsFactoryImpl;

        public TroopsFactoryWrapper(User user, TroopsWrapper troopsWrapper, UserWrapper userWrapper):base(user,userWrapper)
        {
            if (AppModel.Settings.Features.Shop.ClaimedTroopsOrdersEnabled)
                _troopsFactoryImpl = new TroopsPackFactoryImpl(user, userWrapper);
            else
                _troopsFactoryImpl = new TroopsOrderFactoryImpl(user, troopsWrapper);
        }

        #region props
        
        /// <summary>
        /// Hides the base property's read-only view: through this type callers get the live list in
        /// FactoryData and can change it, while a base-typed reference still sees the read-only
        /// wrapper.
        /// </summary>
        public new System.Collections.Generic.List<TroopsOrder> Orders
        {
            get { return FactoryData.Orders; }
        }

        public new System.Collections.Generic.List<TroopsOrder> CompletedOrders
        {
            get { return FactoryData.CompletedOrders; }
        }
        
        #endregion props

        #region methods

        /// <summary>
        /// firstOrderAdded is set by the selected implementation, not by this wrapper.
        /// </summary>
        public void AddOrder(SceneObjectType sot, long count, DateTime time, out bool firstOrderAdded)
        {
            _troopsFactoryImpl.AddOrder(sot, count, time, out firstOrderAdded);
        }

        public void RemoveOrder(SceneObjectType sot, long count)
        {
            _troopsFactoryImpl.RemoveOrder(sot, count);
        }

        public TroopsOrder ClaimOrder(long orderId)
        {
            return _troopsFactoryImpl.ClaimOrder(orderId);
        }

        public void UndoClaimOrder(TroopsOrder order)
        {
            _troopsFactoryImpl.UndoClaimOrder(order);
        }

        /// <summary>
        /// Start the next order with the specified type
        /// </summary>
        /// <param name="groupId">Troop group with firstOrder </param>
        /// <returns>troopsOrder which was started</returns>
        public TroopsOrder StartNextOrder(TroopsGroupId groupId)
        {
            return _troopsFactoryImpl.StartNextOrder( groupId);
        }
        
        public void UndoStartNextOrder(TroopsOrder order)
        {
            _troopsFactoryImpl.UndoStartNextOrder(order);
        }

        public void AddTroops(SceneObjectType sot, long builtCount)
        {
            // Adding and removing share ChangeTroops and differ only in the two callbacks: one
            // applied to the base troops, one routed through User.Troops for the bunker.
            ChangeTroops(sot, builtCount, (changed, troops) => changed.AddTroops(troops), troops => User.Troops.AddTroops(troops));
        }

        public void RemoveTroops(SceneObjectType sot, long count)
        {
            ChangeTroops(sot, count, (changed, troops) => changed.RemoveTroops(troops), troops => User.Troops.RemoveTroops(troops));
        }

        /// <summary>
        /// The same split is used for adding and removing troops. changeFunc is applied to the base
        /// troops, and bunkerFunc, through User.Troops, to the bunker side.
        /// </summary>
        private void ChangeTroops(SceneObjectType sot, long builtCount, Action<Troops, Troops> changeFunc, Action<Troops> bunkerFunc)
        {
            //stupid, but its in the old logic
            if (!User.Sector.HasActiveBunker())
            {
                // Without an active bunker the whole count goes to TroopsData.Troops and no split
                // is calculated.
                var troops = new Troops(sot.Id, builtCount);
                changeFunc(TroopsData.Troops, troops);
                return;
            }
            if (AppModel.Settings.Features.Shop.IsAutohideTroopsEnabled(AppModel.UserId, User.Stats.RegistratinTime) || User.Effect.IsActiveEffectForCurrentUser( Effects.EffectTypeId.UserAutoMoveTroopsBunker))
            {
                // Auto-hide feature or the auto-move effect sends the whole count to the bunker
                // side, ignoring the group percentage.
                var troops = new Troops(sot.Id, builtCount);
                bunkerFunc(troops);
                return;
            }
            var groupId = (int)sot.TroopsInfo.GroupId;
            var maxMoveBunkerPercentage = ConstructionData.GetTroopsMoveToBunkerPercentage(groupId);
            // Math.Round defaults to banker's rounding: 25 troops at 30% gives 7.5, rounded to 8,
            // leaving 17 at base; 10 troops at 25% gives 2.5, rounded to 2, leaving 8.
            var count = (long)Math.Round(builtCount * (maxMoveBunkerPercentage / 100.0));
            var notMoveCount = (builtCount - count);
            // Each side is only touched when its share is positive, so a 0% or 100% setting
            // results in a single callback.
            if (count > 0)
            {
                var troops = new Troops(sot.Id, count);
                bunkerFunc(troops);
            }
            if (notMoveCount > 0)
            {
                var troops = new Troops(sot.Id, notMoveCount);
                changeFunc(TroopsData.Troops, troops);
            }
        }   
        #endregion methods
    }
}
