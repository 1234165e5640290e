/*
 * Backs one worker slot of an action panel, picked by WorkerIndex. Set changes the slot, drops the
 * cached scene-object reference and marks the context dirty. Refresh then reads the worker through
 * the mapper the subclass supplies, publishes its price, name, level and additional-worker data,
 * and works out a States value; only the Busy state turns on the boost path. Subclasses supply the
 * worker type, the count of regular workers, the black-market additional-worker ids and the
 * mapper. The buy methods pass the worker type to ConstructionWorkerHelper, and ShowAggresivePacks
 * uses the item that the last UpdateWorkerInfo stored.
 */
using System;
using System.Collections.Generic;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Mobile.ViewModel.Base.Forms.AggressivePackItems;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Mobile.ViewModel.Base.Forms.Boost;

namespace Assets.Mobile.ViewModel.Base.Controls.ActionPanel
{
    public abstract class BaseActionPanelWorkerItemContext : ActionPanelBaseItemContext<SceneObject>, ISettableContext<int>
    {
        #region Fields
        /// <summary>
        /// Starts at -1, so the first Set with any non-negative index gets past the equality check
        /// in Set and triggers a refresh.
        /// </summary>
        public readonly IntProperty WorkerIndex = new IntProperty(-1);
        public readonly StringProperty WorkerPrice = new StringProperty();
        /// <summary>
        /// Integer copy of CurrentState for binding, written in Refresh right after CurrentState.
        /// </summary>
        public readonly IntProperty State = new IntProperty();
        public readonly IntProperty TypeId = new IntProperty();
        public readonly StringProperty AdditionalWorkerLeftTime = new StringProperty();
        public readonly BoolProperty IsAdditionalWorkerAvailable = new BoolProperty();
        public readonly BoolProperty IsAdditionalWorker = new BoolProperty();
        public readonly BoolProperty IsAdditionalWorkerExist = new BoolProperty();
        public readonly StringProperty AdditionalWorkerPrice = new StringProperty();
        public readonly IntProperty AdditionalWorkerItemsCount = new IntProperty();
        public readonly BoolProperty CanBuyAdditionWorker = new BoolProperty();
        public readonly BoolProperty IsAbleToUseWorker = new BoolProperty();

        /// <summary>
        /// Read by CanBoost and only written in Refresh, so it reports Unavailable until the first
        /// Refresh.
        /// </summary>
        protected States CurrentState = States.Unavailable;
        protected int BlackMarketAdditionalWorkerId;
        /// <summary>
        /// Written by UpdateWorkerInfo from the quest data. Null means no deposit item matches the
        /// additional-worker ids; CanBuyAdditionWorker is then false and ShowAggresivePacks does
        /// nothing.
        /// </summary>
        private int? _requiredItem;

        protected abstract ConstructionWorkerHelper.WorkerTypes WorkerType { get; }
        protected abstract int GetRegularWorkersCount(UserReadGuard user);
        protected abstract List<int> GetAdditionalWorkersIds(UserReadGuard user);
        protected abstract BaseWorkerIndexMapper GetWorkerMapper(UserReadGuard user);
        #endregion
        #region Packages

        /// <summary>
        /// The numeric order matters: Refresh tests CurrentState &gt; ReadyForWorker, so only Ready
        /// and Busy count as a usable worker without additional items.
        /// </summary>
        public enum States
        {
            Unavailable = 0,
            ReadyForWorker = 1,
            Ready = 2,
            Busy = 3
        }
        #endregion
        #region Methods

        protected BaseActionPanelWorkerItemContext()
        {
            
        }

        /// <summary>
        /// Setting the same index returns early. Otherwise ItemRef is reset so the previous slot's
        /// scene object is not kept, and the context is marked dirty for a refresh.
        /// </summary>
        public void Set(int workerIndex)
        {
            if (WorkerIndex.Value == workerIndex)
                return;

            ItemRef.Reset();
            WorkerIndex.Set(workerIndex);

            MarkAsDirty();
        }

        /// <summary>
        /// Besides black-market item changes and payment product changes, this subscribes to
        /// normalization; RefreshOnNormalized below then updates the remaining-time text.
        /// </summary>
        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
            Subscriber.Enable(AppModel.Payments.OnProductsChange);
            Subscriber.EnableOnNormalized();
        }

        /// <summary>
        /// Sealed so that subclasses keep the remaining-time update on every normalization.
        /// </summary>
        protected sealed override void RefreshOnNormalized(UserReadGuard user)
        {
            base.RefreshOnNormalized(user);
            UpdateWorkerLifeTimeInfo(user);
        }

        /// <summary>
        /// UpdateWorkerInfo must run before the state is set, because IsAbleToUseWorker at the end
        /// reads both AdditionalWorkerItemsCount and CurrentState.
        /// </summary>
        protected override void Refresh(UserReadGuard user)
        {
            base.Refresh(user);
            var worker = GetWorker(user, WorkerIndex);
            UpdateWorkerInfo(user, worker);

            CurrentState = GetWorkerState(user, worker);
            State.Set((int) CurrentState);
            // Boost data is only updated while busy, the same rule that CanBoost uses.
            if (CurrentState == States.Busy)
                UpdateBoostInfo(user);

            IsAdditionalWorker.Set(!IsRegularWorker(user, WorkerIndex));
            IsAdditionalWorkerAvailable.Set(IsAdditionalWorker && !GetAdditionalWorkersIds(user).IsNullOrEmpty());
            // Example: a ReadyForWorker slot with zero additional items gives false, one with 2
            // items gives true, and a Ready or Busy slot gives true whatever the count.
            IsAbleToUseWorker.Set(AdditionalWorkerItemsCount > 0 || CurrentState > States.ReadyForWorker);
        }

        /// <summary>
        /// Remaining time is worker.Until minus the normalized user time, in short format; it is
        /// empty when there is no worker or no Until value.
        /// </summary>
        protected void UpdateWorkerLifeTimeInfo(UserReadGuard user)
        {
            var leftTime = String.Empty;
            var worker = GetWorker(user, WorkerIndex);
            if (worker != null && worker.Until != null)
                leftTime = worker.Until.Value.Subtract(user.Normalization.Time).GetDateTimeString(DateFormatModes.Short);
            AdditionalWorkerLeftTime.Set(leftTime);            
        }

        protected virtual void UpdateWorkerInfo(UserReadGuard user, WorkerInfo worker)
        {
            var additionalWorker = GetAdditionalWorker(user);
            var count = user.BlackMarket.GetItemsCount(additionalWorker);
            IsAdditionalWorkerExist.Set(additionalWorker != null && count > 0);
            AdditionalWorkerItemsCount.Set(count);
            // The price is 0 when there is no additional-worker item or the item has no price;
            // otherwise it is the shop's black-market price value from GetAny, cast to int.
            AdditionalWorkerPrice.Set(additionalWorker != null && additionalWorker.HasPrice ? (int) user.Shop.GetBlackMarketItemPrice(additionalWorker).GetAny() : 0);
            _requiredItem = user.Quests.GetFirstDepositIntersectionItem(GetAdditionalWorkersIds(user));
            CanBuyAdditionWorker.Set(_requiredItem.HasValue);

            // Same rule for the slot's own price: 0 when there is no worker or no price.
            WorkerPrice.Set(worker == null || worker.Price == null ? 0 : (int) worker.Price.GetAny());

            // With a scene object, the type id, level and name come from it. Without one only the
            // name is set, and TypeId and Level keep their earlier values.
            if (worker != null && worker.SceneObject != null)
            {
                var so = worker.SceneObject;
                TypeId.Set(so.Type.Id);
                Level.Set(so.Level);
                Name.Set(so.Type.Name);
            }
            else
                Name.Set(GetWorkerName(worker));
        }

        protected virtual string GetWorkerName(WorkerInfo worker)
        {
            // The shown number is 1-based: slot index 0 is passed as 1.
            return Localizer.Instance.Localize("forms-buildingShop-workers_workerName", WorkerIndex.Value + 1);
        }

        public override ConstructionObjInfo GetConstructionInfo(UserReadGuard user)
        {
            // Null when ItemRef holds no scene object, for example for an empty or unavailable
            // slot.
            return !ItemRef.IsNull ? ItemRef.Get(user).ConstructionInfo : null;
        }

        protected bool IsRegularWorker(UserReadGuard user, int index)
        {
            // Regular slots are 0 to count-1. With 2 regular workers, index 2 is not regular, and
            // neither is -1, so IsAdditionalWorker is true for both.
            return index >= 0 && index < GetRegularWorkersCount(user);
        }

        protected override UserRef<SceneObject> GetNewItemRef(UserReadGuard user)
        {
            var worker = GetWorker(user, WorkerIndex);
            // The reference wraps the worker's scene object, or null when the slot has no worker
            // or the worker has no object.
            return new UserRef<SceneObject>(user, worker != null ? worker.SceneObject : null);
        }

        protected override Resources GetBoostCost(UserReadGuard user)
        {
            // Uses the instant boost price of the slot's scene object, so it relies on ItemRef
            // being set.
            return user.Shop.GetInstantObjectBoostPrice(ItemRef.Get(user), false);
        }

        protected override BoostContext.State GetBoostContex()
        {
            return new BoostContext.State(ItemRef);
        }

        protected override bool CanBoost()
        {
            return CurrentState == States.Busy;
        }

        private WorkerInfo GetWorker(UserReadGuard user, int index)
        {
            var mapper = GetWorkerMapper(user);
            // A subclass may return no mapper; every slot then reads as having no worker and so as
            // Unavailable.
            return mapper == null ? null : mapper.GetWorkerInfo(user, index);
        }

        /// <summary>
        /// Busy and Ready map directly. A Disabled slot is offered only if it is not the first slot
        /// and the slot before it is not Disabled as well, so only the first disabled slot after an
        /// enabled one can be bought. Example: slots [Ready, Disabled, Disabled] give index 1
        /// ReadyForWorker, if it has a non-empty price or additional ids exist, and index 2
        /// Unavailable.
        /// </summary>
        private States GetWorkerState(UserReadGuard user, WorkerInfo worker)
        {
            if (worker == null)
                return States.Unavailable;

            switch (worker.State)
            {
                case WorkerInfo.WorkerState.Busy:
                    return States.Busy;
                case WorkerInfo.WorkerState.Ready:
                    return States.Ready;
                case WorkerInfo.WorkerState.Disabled:
                    if (WorkerIndex <= 0)
                        return States.Unavailable;
                    var prevWorker = GetWorker(user, WorkerIndex - 1);
                    if (prevWorker != null && prevWorker.State == WorkerInfo.WorkerState.Disabled)
                        return States.Unavailable;
                    return worker.Price != null && !worker.Price.IsEmpty() ? States.ReadyForWorker :
                        GetAdditionalWorkersIds(user).IsNullOrEmpty() ? States.Unavailable : States.ReadyForWorker;
                default:
                    return States.Unavailable;
            }
        }

        private BlackMarketItem GetAdditionalWorker(UserReadGuard user)
        {
            var workers = GetAdditionalWorkersIds(user);

            // Which black-market item counts as the additional worker is decided by the helper
            // from the subclass's id list.
            return ConstructionWorkerHelper.GetAdditionalWorker(user, workers);
        }

        public void ShowAggresivePacks()
        {
            if (!_requiredItem.HasValue)
                return;
            // Opens the packs form for the deposit item stored by the last refresh.
            AppViewModel.Forms.Open(FormType.AggressivePacksForm, new AggressivePacksFormContext.State(_requiredItem));
        }

        private void BuyAndUseWorker(bool isAdditional)
        {
            // The user guard is held only for the helper call and is disposed right after.
            using (var user = AppModel.ReadUserOrUseCurrent())
                ConstructionWorkerHelper.BuyAndUseWorker(user, new ConstructionWorkerHelper.State(WorkerType, isAdditional));
        }

        /// <summary>
        /// Empty hook that subclasses can override to handle a click on the image.
        /// </summary>
        public virtual void OnImageClick()
        {
        }
        
        public void BuyOrdinaryWorker()
        {
            BuyAndUseWorker(false);
        }

        public void BuyAdditionalWorker()
        {
            BuyAndUseWorker(true);
        }

        #endregion
    }
}
