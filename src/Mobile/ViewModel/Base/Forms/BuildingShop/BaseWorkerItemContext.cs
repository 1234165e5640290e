/*
 * Backs one worker slot in the building shop. A slot is either an indexed worker from the user's
 * list or, when Set receives a black-market item, an additional worker offered for purchase. Set
 * stores the index and marks the context dirty. Refresh then reads the worker through the virtual
 * GetWorkerWithOffset and fills the state, name, target building and price, while
 * RefreshOnNormalized updates only the time text. Subclasses supply the worker kind, lookup, name
 * and time; the base versions return null, false or nothing. OnBuyClick passes the kind and the
 * additional flag to ConstructionWorkerHelper.BuyAndUseWorker.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.BuildingShop
{
    using System;
    using Core.Model.Common;
    using Core.Model.Gameplay;
    using Core.Model.Gameplay.Common.SceneObjects;
    using Core.Model.Gameplay.Shop.BlackMarket.Data;
    using Core.Model.Gameplay.Users;
    using Core.ViewModel.Common.Contextes.Core;
    using Core.ViewModel.Common.Contextes;
    using Mobile.ViewModel.Base.Controls;
    using Helpers;
    using Assets.Core.ViewModel.Common.Misc;
    using DateFormatModes = Assets.Core.ViewModel.Common.Misc.DateFormatModes;

    public class BaseWorkerItemContext : RefreshableContext, ISettableContext2<BaseWorkerItemContext.Params>
    {
        /// <summary>
        /// Stored in VisibleState as an int. SetVisibleState picks among these three values from
        /// the states of this slot and the two before it.
        /// </summary>
        public enum State
        {
            Normal,
            Next,
            Disabled,
        }

        public class Params
        {
            public int Index;
            public BlackMarketItem Item;
        }
        public readonly StringProperty WorkerName = new StringProperty();
        public readonly StringProperty NextWorkerLabel = new StringProperty();
        public readonly StringProperty ObjectName = new StringProperty();
        public readonly StringProperty Time = new StringProperty();

        public readonly BoolProperty IsWorkerBought = new BoolProperty();
        public readonly BoolProperty IsReadyForWork = new BoolProperty();
        public readonly BoolProperty IsInProgress = new BoolProperty();
        public readonly BoolProperty CanUseItem = new BoolProperty();
        public readonly BoolProperty IsAdditionalWorker = new BoolProperty();
        public readonly BoolProperty IsResearcher = new BoolProperty();

        public readonly IntProperty WorkerPrice = new IntProperty();
        public readonly IntProperty VisibleState = new IntProperty();
        public readonly IntProperty BuildingTypeId = new IntProperty();
        public readonly IntProperty BuildingLevel = new IntProperty();

        public readonly UpgradeObjectContext UpgradeObject = new UpgradeObjectContext();

        /// <summary>
        /// -1 marks a black-market item slot. Otherwise this is the position in the user's worker
        /// list, and Set(int) compares against it to skip unchanged indexes.
        /// </summary>
        protected int WorkerIndex;

        public virtual void Set(UserReadGuard user, Params data)
        {
            // IsResearcher is written on both paths, before the branch.
            this.IsResearcher.Set(this.IsReserchWorker());
            if (data.Item == null)
            {
                this.Set(data.Index);
            }
            else
            {
                // -1 sends Refresh down its out-of-range branch, where IsAdditionalWorker being
                // true gives the Normal state with cleared properties.
                this.WorkerIndex = -1;
                this.WorkerName.Set(data.Item.Name);
                this.IsAdditionalWorker.Set(true);
                
                var price = data.Item.GetPrice(user);
                // When the item has no price, WorkerPrice keeps its previous value.
                if (price != null)
                {
                    this.WorkerPrice.Set((int)price.GoldMoney);
                }

                this.CanUseItem.Set(user.BlackMarket.HasItems(data.Item));
            }
        }

        private void Set(int workerIndex)
        {
            // An unchanged index returns without marking the context dirty, so nothing is
            // recomputed.
            if (this.WorkerIndex == workerIndex)
            {
                return;
            }
            this.WorkerIndex = workerIndex;
            this.IsAdditionalWorker.Set(false);

            // The slot properties are not filled here; they are written later in Refresh from the
            // new index.
            this.MarkAsDirty();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // Both the worker and researcher change events are subscribed whatever this slot's
            // kind is.
            this.Subscriber.Enable(user.Workers.OnChanged);
            this.Subscriber.Enable(user.Researchers.OnChanged);
            this.Subscriber.EnableOnNormalized(user);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            this.Time.Set(this.GetTime(user));
        }

        protected override void Refresh(UserReadGuard user)
        {
            // Out of range covers the -1 item slot and any index at or past the maximum worker
            // count. A regular slot becomes Disabled; an additional one becomes Normal with its
            // target properties cleared.
            if (this.WorkerIndex < 0 || this.WorkerIndex >= this.GetWorkersCount(user))
            {
                if (!this.IsAdditionalWorker.Read())
                {
                    this.VisibleState.Set((int) State.Disabled);
                }
                else
                {
                    this.VisibleState.Set((int) State.Normal);
                    this.ResetProperties();
                }
                return;
            }

            var worker = this.GetWorkerWithOffset(user);
            var so = worker.SceneObject;
            // A worker with an end time is shown as an additional worker.
            this.IsAdditionalWorker.Set(worker.Until != null);
            this.SetVisibleState(user, worker);
            this.SetWorkerName();
            this.SetWorkerParams(user, worker, so);
            this.Time.Set(this.GetTime(user));
        }

        protected virtual string GetTime(UserReadGuard user)
        {
            return null;
        }

        protected virtual WorkerInfo GetWorkerWithOffset(UserReadGuard user, int offset = 0)
        {
            return null;
        }
        
        protected virtual void SetWorkerName()
        {
            
        }

        protected virtual bool IsReserchWorker()
        {
            return false;
        }

        /// <summary>
        /// The maximum count is taken for the worker kind chosen by IsReserchWorker. Refresh and
        /// the subclass time lookup both bound WorkerIndex by it.
        /// </summary>
        protected int GetWorkersCount(UserReadGuard user)
        {
            return this.IsReserchWorker() ?
                ConstructionWorkerHelper.GetMaxWorkersCount(user, ConstructionWorkerHelper.WorkerTypes.ResearchWorker) :
                ConstructionWorkerHelper.GetMaxWorkersCount(user, ConstructionWorkerHelper.WorkerTypes.BuildWorker);
        }

        /// <summary>
        /// Only disabled slots past index 1 can be anything but Normal. For a disabled slot, if the
        /// previous slot is disabled and the one before that is not, the result is Next; if both
        /// are disabled, the result is Disabled. Example: slots 0 and 1 ready and slots 2, 3 and 4
        /// disabled give 2 Normal, 3 Next and 4 Disabled.
        /// </summary>
        private void SetVisibleState(UserReadGuard user, WorkerInfo worker)
        {
            if (worker.State == WorkerInfo.WorkerState.Disabled && this.WorkerIndex > 1)
            {
                var prevWorker = this.GetWorkerWithOffset(user, 1);
                var pprevWorker = this.GetWorkerWithOffset(user, 2);
                if (prevWorker.State == WorkerInfo.WorkerState.Disabled && pprevWorker.State != WorkerInfo.WorkerState.Disabled)
                {
                    this.VisibleState.Set((int) State.Next);
                }
                else if (prevWorker.State == WorkerInfo.WorkerState.Disabled && pprevWorker.State == WorkerInfo.WorkerState.Disabled)
                {
                    this.VisibleState.Set((int) State.Disabled);
                }
                else
                {
                    this.VisibleState.Set((int) State.Normal);
                }
            }
            else
            {
                this.VisibleState.Set((int) State.Normal);
            }
        }

        /// <summary>
        /// A busy worker with a scene object shows the building name with level + 1, the preview
        /// level and the upgrade target. A ready worker clears the target. A disabled worker resets
        /// everything and shows its gold price, or 0 when it has none. A busy worker without a
        /// scene object matches no branch and leaves the properties as they were.
        /// </summary>
        private void SetWorkerParams(UserReadGuard user, WorkerInfo worker, SceneObject so)
        {
            if (worker.State == WorkerInfo.WorkerState.Busy && so != null)
            {
                this.IsWorkerBought.Set(true);
                this.IsReadyForWork.Set(false);
                this.IsInProgress.Set(true);
                this.WorkerPrice.Set(0);
                // The level shown is one above the current construction level.
                this.ObjectName.SetLocalizedValue("forms-buildingShop-workers_objectName", so.Type.Name, so.ConstructionInfo.Level + 1);
                this.BuildingTypeId.Set(so.Type.Id);
                this.BuildingLevel.Set(BuildingFormatHelper.GetBuildingPreviewLevel(so));
                this.UpgradeObject.SetSceneObjectForUpgrade(new UserRef<SceneObject>(user, so));
            }
            else if (worker.State == WorkerInfo.WorkerState.Ready)
            {
                this.IsWorkerBought.Set(true);
                this.IsReadyForWork.Set(true);
                this.IsInProgress.Set(false);
                this.WorkerPrice.Set(0);
                this.ObjectName.Set(string.Empty);
                this.BuildingTypeId.Set(-1);
                this.BuildingLevel.Set(0);
            }
            else if (worker.State == WorkerInfo.WorkerState.Disabled)
            {
                this.ResetProperties();
                this.WorkerPrice.Set(worker.Price != null ? (int)worker.Price.GoldMoney : 0);
            }
        }

        /// <summary>
        /// Clears the target and status flags but not WorkerPrice, which callers set separately.
        /// </summary>
        protected void ResetProperties()
        {
            this.IsWorkerBought.Set(false);
            this.IsReadyForWork.Set(false);
            this.IsInProgress.Set(false);
            this.ObjectName.Set(string.Empty);
            this.BuildingTypeId.Set(-1);
            this.BuildingLevel.Set(0);
            this.UpgradeObject.SetSceneObjectForUpgrade(default(UserRef<SceneObject>));
        }

        /// <summary>
        /// Remaining time is Until minus the user's normalized time. Empty is returned for a null
        /// worker, a worker with no end time, or a time already past. Example: Until 10:05 and now
        /// 10:00 give five minutes in three-value format.
        /// </summary>
        protected static string GetProgressTime(UserReadGuard user, WorkerInfo worker)
        {
            if (worker == null || worker.Until == null)
            {
                return string.Empty;
            }

            var remain = worker.Until.Value - user.Normalization.Time;
            return remain.TotalSeconds < 0 ? string.Empty : FormatHelper.GetDateTimeString(remain, DateFormatModes.ThreeValues);
        }

        public void OnBuyClick()
        {
            using (var user = Core.Model.AppModel.ReadUserOrUseCurrent())
            {
                this.ProcessWorker(user);
            }
        }

        private void ProcessWorker(UserReadGuard user)
        {
            // The worker kind and the current IsAdditionalWorker value are read at click time and
            // passed together as the purchase state.
            ConstructionWorkerHelper.BuyAndUseWorker(user, this.IsReserchWorker() ? 
                new ConstructionWorkerHelper.State(ConstructionWorkerHelper.WorkerTypes.ResearchWorker, this.IsAdditionalWorker.Read()) :
                new ConstructionWorkerHelper.State(ConstructionWorkerHelper.WorkerTypes.BuildWorker, this.IsAdditionalWorker.Read()));
        }
    }
}
