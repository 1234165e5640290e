/*
 * Drives an action panel's training tab and its per-group rows. ActionPanelTrainingContext keeps
 * an ordered list of troop group ids and builds one row context per id. For the tab badge and the
 * nearest timer, it recomputes each group's first order, but only for groups whose ordering is
 * enabled. Each ActionPanelTrainingItemContext is given a group through Set. On Refresh it reads
 * that group's first order, chooses one of four action states and a boost type, and fills its
 * bindable properties. RefreshOnNormalized then updates only progress, time left and crystal price
 * from the order reference and boost type that Refresh stored, so Refresh has to run before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;
using Assets.Mobile.ViewModel.Base.Forms.Boost;
using Assets.Mobile.ViewModel.Base.Forms.ScientificCenter;
using Assets.Mobile.ViewModel.Base.Forms.TechInfo;
using Assets.Mobile.ViewModel.Base.Forms.UnitShop;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Controls.ActionPanel
{
    public class ActionPanelTrainingContext : BaseActionPanelTabContext
    {
        /// <summary>
        /// One row context per entry of GroupIds, filled by SetItems.
        /// </summary>
        public readonly ContextList<ActionPanelTrainingItemContext> Items = new ContextList<ActionPanelTrainingItemContext>();
        /// <summary>
        /// Parallel to GroupIds: a slot is null when ordering is disabled for that group or no
        /// first order was returned.
        /// </summary>
        private TroopsOrder[] _enabledOrders;

        protected readonly TroopsGroupId[] GroupIds;

        /// <summary>
        /// The default tab shows these four groups in this order; Infantry2 is not among them.
        /// </summary>
        public ActionPanelTrainingContext()
            : this(TroopsGroupId.Infantry,
                   TroopsGroupId.Armoured,
                   TroopsGroupId.Artillery,
                   TroopsGroupId.Aerospace)
        {
        }

        /// <summary>
        /// Subclasses choose their own groups; the array is kept as given, not copied.
        /// </summary>
        protected ActionPanelTrainingContext(params TroopsGroupId[] groups)
        {
            GroupIds = groups;
        }

        protected override void Initialize(UserReadGuard user)
        {
            UpdateEnabledOrders(user);
            SetItems();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            base.Subscribe(user);
            // Besides the base normalized refresh, any change to troop orders triggers a full
            // refresh.
            Subscriber.Enable(user.Troops.Factory.OnTroopsOrderChanged);
        }

        protected override string GetBage(UserReadGuard user)
        {
            // Orders are re-read on every call, so the badge never uses a stale array.
            UpdateEnabledOrders(user);
            // The numerator counts only non-null slots, while the denominator counts every group,
            // locked ones included; for example two active orders out of four groups give "2/4".
            int inprogressOrders = _enabledOrders.Count(o => null != o);
            return string.Format("{0}/{1}", inprogressOrders, _enabledOrders.Length);
        }

        protected override ProgressInfo GetNearest(UserReadGuard user)
        {
            UpdateEnabledOrders(user);
            // The array can contain nulls for disabled groups; the factory picks the order with
            // the least total time left from it.
            return new TroopsOrderProgressInfo(user.Troops.Factory.GetOrderWithMinimalTotalTimeLeft(_enabledOrders));
        }

        protected virtual void SetItems()
        {
            Items.Set(GroupIds);
        }

        private void UpdateEnabledOrders(UserReadGuard user)
        {
            // A fresh array is made each time, so its length always matches GroupIds.
            _enabledOrders = new TroopsOrder[GroupIds.Length];
            for (int idx = 0; idx < GroupIds.Length; idx++)
            {
                _enabledOrders[idx] = GetOrder(user, GroupIds[idx]);
            }
        }

        private static TroopsOrder GetOrder(UserReadGuard user, TroopsGroupId groupId)
        {
            // A disabled group yields null even if the factory holds an order for it.
            return !user.Troops.Factory.IsOrderEnabled(user, groupId)
                ? null
                : user.Troops.Factory.GetFirstOrder(groupId);
        }
    }

    /// <summary>
    /// One training row bound to a single troop group. Call Set before any refresh, because every
    /// lookup here uses _currentGroup.
    /// </summary>
    public class ActionPanelTrainingItemContext : RefreshableContext, ISettableContext<TroopsGroupId>
    {
        /// <summary>
        /// The ActionType property publishes these values as ints, and OnActionButtonClick casts
        /// them back.
        /// </summary>
        protected enum ActionTypes
        {
            GroupInProgress,
            GroupIsEmpty,
            GroupIsLocked,
            GroupCompleted
        }

        protected enum BoostTypes
        {
            BoostWithItems,
            BoostWithCrystals
        }

        public readonly IntProperty Group = new IntProperty();
        public readonly IntProperty ActionType = new IntProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty BadgeText = new StringProperty();
        public readonly IntProperty TroopsType = new IntProperty();
        public readonly FloatProperty Progress = new FloatProperty();
        public readonly StringProperty TimeLeft = new StringProperty();
        public readonly StringProperty ActionText = new StringProperty();
        public readonly IntProperty BoostCost = new IntProperty();
        public readonly IntProperty BoostType = new IntProperty();

        /// <summary>
        /// Set by Set and read by every refresh and click handler.
        /// </summary>
        private TroopsGroupId _currentGroup;
        private BoostTypes _boostType;

        /// <summary>
        /// Both are rebuilt on each Refresh; CurrentSot is null when the group has no current
        /// order.
        /// </summary>
        protected SceneObjectType CurrentSot;
        protected UserRef<TroopsOrder> CurrnetOrder;
        /// <summary>
        /// Filled only while the group is locked; they filter the change subscriptions and choose
        /// which form OnShowRequiredButtonClick opens.
        /// </summary>
        private SceneObjectType _lockedTech;
        private SceneObjectType _lockedBuilding;

        public ActionPanelTrainingItemContext()
        {
        }

        /// <summary>
        /// Only stores the group and publishes it as an int; it does not refresh the row itself.
        /// </summary>
        public void Set(TroopsGroupId group)
        {
            _currentGroup = group;
            Group.Set((int)_currentGroup);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Troops.Factory.OnTroopsOrderChanged);
            // Only a change to the exact technology blocking this group triggers a refresh; while
            // _lockedTech is null, every technology change is ignored.
            Subscriber.Enable(user.Technologies.OnChanged, o => null != _lockedTech &&
                o.TypeId == _lockedTech.Id);
            Subscriber.Enable(user.Sector.OnBuildingFinished, o => null != _lockedBuilding &&
                o.TypeId == _lockedBuilding.Id);
            Subscriber.Enable(user.BlackMarket.ItemsChanged);

            // Also receives the lighter normalized refresh, which updates only the timer fields.
            Subscriber.EnableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            TroopsOrder order = CurrnetOrder.Get(user);
            string timeLeft = string.Empty;
            int price = 0;
            float progress = 0f;
            // Progress arrives as a percentage; for example 45 becomes 0.45. When there is no
            // value, progress and time stay at 0 and empty.
            int? totalProgress = user.Troops.Factory.GetOrderTotalProgress(order);
            if (totalProgress.HasValue)
            {
                TimeSpan? left = user.Troops.Factory.GetOrderTotalTimeLeft(order);
                progress = totalProgress.Value / 100f;
                // Times of one second or less are shown as an empty string.
                if (left.HasValue && left.Value.TotalSeconds > 1)
                {
                    timeLeft = FormatHelper.GetDateTimeString(left.Value, mode: DateFormatModes.Short);
                }
            }
            // A price is computed only for crystal boosts; with item boosts BoostCost stays 0.
            if (_boostType == BoostTypes.BoostWithCrystals)
            {
                Resources cost = GetBoostCost(user);
                // A null cost, as with no current order, becomes 0; GoldMoney is cast to int.
                price = null == cost ? 0 : (int)cost.GoldMoney;
            }
            Progress.Set(progress);
            TimeLeft.Set(timeLeft);
            BoostCost.Set(price);
        }

        protected override void Refresh(UserReadGuard user)
        {
            TroopsFactoryWrapperReadOnly factory = user.Troops.Factory;
            TroopsOrder order = factory.GetFirstOrder(_currentGroup);
            // Stored so the normalized refresh and the click handlers can re-resolve the same
            // order later.
            CurrnetOrder = new UserRef<TroopsOrder>(user, order);
            CurrentSot = CurrnetOrder.IsNull ? null : StaticData.GetObjectType(order.TypeId);
            _boostType = GetBoostType(user);
            BoostType.Set((int)_boostType);
            // Set before the switch below, which reads the value back from the property.
            ActionType.Set((int)GetActionType(user));
            // Without a current order, the row shows the group's name instead of a unit name.
            Name.Set(null == CurrentSot ? TroopsTypeInfoHelper.GetUnitGroup(_currentGroup) : CurrentSot.Name);
            switch ((ActionTypes)ActionType.Value)
            {
                case ActionTypes.GroupCompleted:
                    {
                        // Shows the unit type of the finished order, or 0 if the factory returns
                        // none.
                        TroopsOrder completeOrder = user.Troops.Factory.GetCompleteOrder(_currentGroup);
                        TroopsType.Set(completeOrder != null ? completeOrder.TypeId : 0);
                        break;
                    }
                case ActionTypes.GroupInProgress:
                    {
                        if (null != CurrentSot)
                        {
                            // When CurrentSot is null, TroopsType keeps its previous value.
                            TroopsType.Set(CurrentSot.Id);
                        }
                        break;
                    }
                case ActionTypes.GroupIsEmpty:
                    {
                        ActionText.SetLocalizedValue("controls-actionPanel-training-toUnitsShop");
                        break;
                    }
                case ActionTypes.GroupIsLocked:
                    {
                        ActionText.SetLocalizedValue("controls-actionPanel-training-open");
                        break;
                    }
            }

            int? totalProgress = factory.GetOrderTotalProgress(order);
            // A missing progress counts as 100%, so the badge then shows the full count.
            if (!totalProgress.HasValue)
            {
                totalProgress = 100;
            }

            // The badge shows completed units out of the total, and only while in progress; for
            // example TotalCount 10 at 37% gives (int)3.7 = 3, so "3/10".
            BadgeText.Set(order != null && ActionType == (int)ActionTypes.GroupInProgress ?
                string.Format("{0}/{1}",
                    (int)(order.TotalCount*totalProgress.Value/100f),
                    order.TotalCount) : string.Empty);

            // Only a locked group needs its missing requirements looked up.
            if (ActionType != (int)ActionTypes.GroupIsLocked)
            {
                return;
            }

            List<SceneObjectType> lockedBuildings = user.Troops.Factory.GetMissingObjects(user, _currentGroup);

            // The first missing technology and the first missing building are taken; either one
            // may be null.
            _lockedTech = lockedBuildings.Find(type => type.IsTechnology);
            _lockedBuilding = lockedBuildings.Find(type => type.IsBuilding);
        }

        protected virtual ActionTypes GetActionType(UserReadGuard user)
        {
            // A completed order wins over every other state. Without a current order, the group is
            // empty if ordering is enabled and locked otherwise; any current order means in
            // progress.
            return user.Troops.Factory.IsOrderCompleted(_currentGroup)
                ? ActionTypes.GroupCompleted
                : CurrnetOrder.IsNull
                    ? (user.Troops.Factory.IsOrderEnabled(user, _currentGroup)
                        ? ActionTypes.GroupIsEmpty
                        : ActionTypes.GroupIsLocked)
                    : ActionTypes.GroupInProgress;
        }

        protected virtual BoostTypes GetBoostType(UserReadGuard user)
        {
            // Item boosts take priority whenever the user holds any time-boost item.
            return BoostsHelper.HasTimeBoostItems(user)
                ? BoostTypes.BoostWithItems
                : BoostTypes.BoostWithCrystals;
        }

        protected Resources GetBoostCost(UserReadGuard user)
        {
            return CurrnetOrder.IsNull
                ? null
                : user.Shop.GetInstantTroopsOrderPrice(CurrnetOrder.Get(user));
        }

        private void OnShowUnitsShopButtonClick()
        {
            // Groups not listed fall back to the infantry tab, and Infantry2 shares it.
            var state = UnitShopBaseContext.Tab.Infantry;
            switch (_currentGroup)
            {
                case TroopsGroupId.Infantry:
                case TroopsGroupId.Infantry2:
                    state = UnitShopBaseContext.Tab.Infantry;
                    break;
                case TroopsGroupId.Armoured:
                    state = UnitShopBaseContext.Tab.Armoured;
                    break;
                case TroopsGroupId.Artillery:
                    state = UnitShopBaseContext.Tab.Artillery;
                    break;
                case TroopsGroupId.Aerospace:
                    state = UnitShopBaseContext.Tab.Aerospace;
                    break;
            }
            AppViewModel.Forms.Open(FormType.UnitShopForm, new UnitShopBaseContext.State(state));
        }

        private void OnShowRequiredButtonClick()
        {
            // A missing technology takes priority over a missing building.
            if (null != _lockedTech)
            {
                AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State(_lockedTech));
                return;
            }

            if (null == _lockedBuilding)
            {
                return;
            }

            SceneObject building;
            int? targetSlot;
            UserRef<SceneObject> buildingRef;
            // The user guard covers only the reads; the form opens after the guard is released.
            using (UserReadGuard user = AppModel.ReadUser())
            {
                building = user.Sector.GetBuildingWithMaxLevel(_lockedBuilding.Id);
                buildingRef = new UserRef<SceneObject>(user, building);
                targetSlot = user.Sector.GetTargetSlot(_lockedBuilding.Id);
            }

            // With no building of that type yet, the form opens for the type at its target slot;
            // otherwise it opens for the highest-level instance.
            BuildingInfoContext.State state = building == null
                ? new BuildingInfoContext.State(_lockedBuilding, targetSlot)
                : new BuildingInfoContext.State(buildingRef);

            AppViewModel.Forms.Open(FormType.BuildingInfoForm, state);
        }

        public virtual void OnBoostButtonClick()
        {
            // Boosting needs both a resolved order and its unit type, and does nothing otherwise.
            if (CurrnetOrder.IsNull || CurrentSot == null)
            {
                return;
            }

            switch (_boostType)
            {
                case BoostTypes.BoostWithItems:
                    AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(CurrnetOrder));
                    break;
                case BoostTypes.BoostWithCrystals:
                    // The price is computed under the guard; the boost command runs only through
                    // the callback that MiniBankHelper calls on confirmation.
                    using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
                        {
                            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
                            {
                                Price = GetBoostCost(user),
                                OnOkCallback = new Core.Model.Gameplay.Shop.Commands.BuyTroopsOrderBoostCmd(CurrnetOrder).Execute
                            });
                        }
                    break;
            }
        }

        public void OnActionButtonClick()
        {
            // GroupCompleted has no action here; finished troops are claimed through
            // OnTakeDoneTroops.
            switch ((ActionTypes)ActionType.Value)
            {
                case ActionTypes.GroupInProgress:
                case ActionTypes.GroupIsEmpty:
                    OnShowUnitsShopButtonClick();
                    break;
                case ActionTypes.GroupIsLocked:
                    OnShowRequiredButtonClick();
                    break;
            }
        }

        public void OnShowUnitsShopQueueButtonClick()
        {
            AppViewModel.Forms.Open(FormType.UnitShopForm, new UnitShopBaseContext.State(UnitShopBaseContext.Tab.Queue));
        }

        public void OnTakeDoneTroops()
        {
            UserRef<TroopsOrder> order;
            using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
            {
                // The finished order is captured as a reference inside the guard, and the command
                // runs after the guard is released.
                order = new UserRef<TroopsOrder>(user, user.Troops.Factory.GetCompleteOrder(_currentGroup));
            }

            if (order.IsNull)
            {
                return;
            }

            // Marking the context dirty when the claim finishes triggers a refresh, so the row
            // leaves the completed state.
            new Core.Model.Gameplay.Shop.Commands.ClaimTroopsPackCmd(order)
                .IfFinished(MarkAsDirty)
                .Execute();
        }
    }
}
