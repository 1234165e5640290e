/*
 * Drives the unit-info form for recruiting troops: it works out one unit's cost and training time,
 * the allowed quantity range and whether an order breaks the per-group queue time or size limits.
 * Set stores the unit being viewed and marks the context dirty. Refresh computes cost and training
 * time, then calls CheckAvailableQuantity, which fills the min/max range and the two limit flags.
 * Slider changes flow through ChangeSelectedValue into InputSelectorValue and the
 * required-resources display. BuyUnits reads those flags and either buys directly or shows a
 * dialog offering a trimmed order that fits the limit.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.UnitInfo
{
    using System;
    using System.Linq;
    using Assets.Core.Model;
    using Assets.Core.Model.Common;
    using Assets.Core.Model.Common.Localization;
    using Assets.Core.Model.Gameplay;
    using Assets.Core.Model.Gameplay.Common;
    using Assets.Core.Model.Gameplay.Common.SceneObjects;
    using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
    using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
    using Assets.Core.Model.Gameplay.Troops;
    using Assets.Core.Model.Network.GameServer;
    using Assets.Core.ViewModel;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Core.ViewModel.Common.Misc;
    using DateFormatModes = Assets.Core.ViewModel.Common.Misc.DateFormatModes;
    using Assets.Core.ViewModel.Common.Navigation;
    using Assets.Mobile.ViewModel.Base.Controls;
    using Assets.Mobile.ViewModel.Base.Forms.UnitShop;
    using Assets.Mobile.ViewModel.Base.Helpers;
    using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
    using Assets.Mobile.ViewModel.Base.Popups;
    using Assets.Core.Model.Gameplay.Shop.Commands;
    using Assets.Core.Views.Base.Common.Misc;

    public class UnitInfoDefaultContext : UnitInfoBaseContext
    {
        /// <summary>
        /// Only Own troops, excluding Robots, get their cost, full training time and target
        /// building computed in Refresh.
        /// </summary>
        private TroopsOwnerType _troopsOwnerType;

        /// <summary>
        /// When true, CheckAvailableQuantity ignores resources and fixes the range to 0..1.
        /// </summary>
        private bool _byQuest;

        /// <summary>
        /// True when the troop has SupportParameters; Refresh then leaves the slider untouched. It
        /// is only reassigned for troop types, so a non-troop keeps the previous value.
        /// </summary>
        private bool _isStrategist;

        /// <summary>
        /// Seconds needed to train one unit after bonuses; both limit checks and the trimmed counts
        /// divide or multiply by it.
        /// </summary>
        protected double UnitTrainingTime;

        /// <summary>
        /// Building type that trains the current group, or null when the user's sector has no such
        /// building; BuyUnits then does nothing past the resource check.
        /// </summary>
        private SceneObjectType _targetBuildingType;

        /// <summary>
        /// Holds the negation of IsTimeLimitExceeded, so it is true while the order still fits
        /// within the time limit.
        /// </summary>
        public readonly BoolProperty TrainingTimeLimitExceeded = new BoolProperty();

        public readonly BoolProperty QueueSizeLimitExceeded = new BoolProperty();

        public readonly StringProperty QueueTrainingTime = new StringProperty();

        public readonly StringProperty FullTrainingTime = new StringProperty();

        public UnitInfoDefaultContext()
        {
        }

        /// <summary>
        /// The nonBuyingSource argument is not read here.
        /// </summary>
        public void Set(SceneObjectType type, TroopsOwnerType troopsOwnerType, bool byQuest = false, bool nonBuyingSource = false)
        {
            CurrentUnitType = type;
            _troopsOwnerType = troopsOwnerType;
            _byQuest = byQuest;
            MarkAsDirty();
        }

        /// <summary>
        /// Must run after UnitTrainingTime and CurrentUnitCost are set, since both feed the
        /// quantity and limit results.
        /// </summary>
        public override void CheckAvailableQuantity(UserReadGuard user)
        {
            if (CurrentUnitType == null)
            {
                return;
            }

            if (_byQuest)
            {
                MinUnitQuantity.Set(0);
                MinUnitQuantityLabel.Set(0);
                MaxUnitQuantity.Set(1);
                return;
            }

            // The minimum is 0 when at most one unit is affordable and 1 otherwise; for example
            // maxCount 5 gives range 1..5, and maxCount 1 gives 0..1.
            var maxCount = UnitBuyingQuantityHelper.CaltulateAvalaibelQuantity(user.Resources.Raw, CurrentUnitCost);
            MinUnitQuantity.Set(maxCount == 0 || maxCount == 1 ? 0 : 1);
            MinUnitQuantityLabel.Set(maxCount == 0 || maxCount == 1 ? 0 : 1);
            MaxUnitQuantity.Set(maxCount);

            var orderQueueWorkingTime = user.Troops.Factory.GetGroupQueueTime(this.CurrentUnitType.TroopsInfo.GroupId);
            // Shows how much of the group's time limit is still free after the orders already
            // queued.
            this.QueueTrainingTime.Set(FormatHelper.GetDateTimeString(this.GetTimeLimit(user) - orderQueueWorkingTime, DateFormatModes.Full, false, true, false, false));

            var count = (int)Math.Round(this.SliderSelectorValue.Value);
            var totalTrainingTime = TimeSpan.FromSeconds(this.UnitTrainingTime * count);
            // Uses the slider's rounded value, so the flags describe the count currently shown.
            this.TrainingTimeLimitExceeded.Set(!this.IsTimeLimitExceeded(user, totalTrainingTime));
            this.QueueSizeLimitExceeded.Set(this.IsQueueLimitExceeded(user, count));
        }

        protected override void Refresh(UserReadGuard user)
        {
            if (CurrentUnitType == null)
            {
                return;
            }

            // Only troop types update _isStrategist.
            if (CurrentUnitType.IsTroop)
            {
                _isStrategist = CurrentUnitType.TroopsInfo.SupportParameters != null;
            }

            // Level 1 construction seconds give the base time; types without SaleableInfo start
            // from 0 before bonuses are applied.
            var buildTime = CurrentUnitType.SaleableInfo != null
                ? CurrentUnitType.SaleableInfo.GetLevelInfo(1).ConstructionSeconds
                : 0;
            UnitTrainingTime = TroopsHelper.GetTrainingTimeWithBonuses(user, CurrentUnitType.Id, buildTime, _troopsOwnerType);

            if (_troopsOwnerType == TroopsOwnerType.Own && CurrentUnitType.TroopsInfo.GroupId != TroopsGroupId.Robots)
            {
                // Takes the price from the buying object if one exists; otherwise CurrentUnitCost
                // keeps its earlier value, which OnEnabled sets to empty resources.
                var so = user.Buying.GetBuyingObject(CurrentUnitType);
                if (so != null && so.SaleableInfo != null)
                {
                    this.CurrentUnitCost = so.SaleableInfo.Price;
                }

                // FullCost is a copy, so scaling it later does not change the per-unit cost.
                this.FullCost = this.CurrentUnitCost.Clone();
                this.FullTrainingTime.Set(
                    FormatHelper.GetDateTimeString(
                        TimeSpan.FromSeconds(this.UnitTrainingTime), DateFormatModes.ThreeValues, false, false, false, false));

                this.SetTargetBuildingType(user);
            }

            this.CheckAvailableQuantity(user);

            // Non-strategist units start at one unit when any are affordable; when none are, the
            // cost parameters are reset.
            if (!this._isStrategist)
            {
                if (this.MaxUnitQuantity.Value != 0)
                {
                    this.SliderSelectorValue.Set(1d);
                }
                else
                {
                    this.ResetUnitCostParameters(user);
                }
            }

            // Runs last so it uses the input value and FullCost left by the steps above.
            this.SetRequiredResources(user);
        }

        /// <summary>
        /// Scales FullCost by the input count, treating zero or negative input as 1; for example
        /// cost 100 with input 3 gives 300. The second set is that total minus the user's current
        /// resources.
        /// </summary>
        protected void SetRequiredResources(UserReadGuard user)
        {
            var recruitResourcesRequiredAll = Resources.Scale(
                this.FullCost, this.InputSelectorValue.Value <= 0 ? 1 : this.InputSelectorValue.Value);

            var resourcesToBalance = recruitResourcesRequiredAll.Clone().Substract(user.Resources.Raw);
            this.RequiredResources.Set(recruitResourcesRequiredAll, string.Empty, resourcesToBalance);
        }

        /// <summary>
        /// Gives both cost fields fresh empty values so the unit cost and its scaled totals never
        /// start out null.
        /// </summary>
        protected override void OnEnabled()
        {
            this.FullCost = new Resources();
            this.CurrentUnitCost = new Resources();
        }

        /// <summary>
        /// Rounds the slider to a whole unit count and copies it to the input field. At zero the
        /// training time and resource display are left as they were.
        /// </summary>
        protected override void ChangeSelectedValue()
        {
            var count = (int)Math.Round(this.SliderSelectorValue.Value);
            var totalTrainingTime = TimeSpan.FromSeconds(this.UnitTrainingTime * count);

            this.InputSelectorValue.Set(count);

            if (count == 0)
            {
                return;
            }

            this.FullTrainingTime.Set(FormatHelper.GetDateTimeString(
                totalTrainingTime, DateFormatModes.Full, false, false, false, false));
            // Opens its own user read because this runs from UI value changes without a user
            // passed in.
            using (var userRead = AppModel.ReadUserOrUseCurrent())
            {
                this.SetRequiredResources(userRead);
            }
        }

        /// <summary>
        /// Returns zero hours when the limits table is missing or has no entry for the group, since
        /// TryGetValue leaves the out value at its default.
        /// </summary>
        protected TimeSpan GetTimeLimit(UserReadGuard user)
        {
            var timeLimitHours = 0d;
            if (user.ConstructionData.TroopsQueueHoursLimit != null)
            {
                user.ConstructionData.TroopsQueueHoursLimit.TryGetValue((int)CurrentUnitType.TroopsInfo.GroupId, out timeLimitHours);
            }

            return TimeSpan.FromHours(timeLimitHours);
        }

        /// <summary>
        /// Returns 0 when there is no entry for the group; IsQueueLimitExceeded treats 0 as no
        /// limit.
        /// </summary>
        protected long GetQueueSizeLimit(UserReadGuard user)
        {
            var queueSizeLimit = 0L;
            if (user.ConstructionData.TroopsQueueCountLimit != null)
            {
                user.ConstructionData.TroopsQueueCountLimit.TryGetValue((int)CurrentUnitType.TroopsInfo.GroupId, out queueSizeLimit);
            }

            return queueSizeLimit;
        }

        /// <summary>
        /// Finds the first building in the sector whose type id matches the group's training
        /// building.
        /// </summary>
        private void SetTargetBuildingType(UserReadGuard user)
        {
            var bTypeId = GetBuildingTypeId();
            var building = user.Sector.Buildings.FirstOrDefault(b => b.TypeId == bTypeId);

            this._targetBuildingType = building != null ? building.Type : null;
        }

        /// <summary>
        /// Maps each troop group to the building that trains it; any other group, such as Robots,
        /// falls back to Barracks.
        /// </summary>
        protected int GetBuildingTypeId()
        {
            switch (this.CurrentUnitType.TroopsInfo.GroupId)
            {
                case TroopsGroupId.Infantry:
                    return BuildingTypeId.BuildingIdBarracks;
                case TroopsGroupId.Armoured:
                    return BuildingTypeId.BuildingIdMotorizedInfantryFactory;
                case TroopsGroupId.Artillery:
                    return BuildingTypeId.BuildingIdArtillerySystemsCenter;
                case TroopsGroupId.Aerospace:
                    return BuildingTypeId.BuildingIdAirbase;
            }

            return BuildingTypeId.BuildingIdBarracks;
        }

        /// <summary>
        /// Called when the order would exceed the queue size limit. The free slots equal the limit
        /// minus the unit counts already queued; for example limit 50 with 42 queued leaves 8. If
        /// no slots are left, an information box is shown; otherwise the user may confirm buying
        /// the 8 that fit.
        /// </summary>
        private void ProcessQueueSizeOverhead(int quantity)
        {
            bool isMaxLevel;
            long totalQueue;
            long queueSizeLimit;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var orders = user.Troops.Factory.GetAllOrders(this.CurrentUnitType.TroopsInfo.GroupId);
                totalQueue = orders == null ? 0 : orders.Sum(order => order.TotalCount);

                // Whether the building is at max level only chooses the message: upgrading the
                // named building is suggested only when it is not at max level.
                var building = user.Sector.GetBuildingByType(this._targetBuildingType.Id);

                isMaxLevel = building != null && building.Level == building.MaxLevel;
                queueSizeLimit = this.GetQueueSizeLimit(user);
            }

            var availableCount = queueSizeLimit - totalQueue;

            if (availableCount <= 0)
            {
                var message = isMaxLevel
                    ? Localizer.Instance.Localize("forms-unitInfo-fullQueueSizeLimit-maxBuildingLevel")
                    : Localizer.Instance.Localize("forms-unitInfo-fullQueueSizeLimit-nonMaxBuildingLevel", this._targetBuildingType.Name);
                AppViewModel.Dialogs.OpenMessageBox(message);
            }
            else
            {
                var message = isMaxLevel
                    ? Localizer.Instance.Localize("forms-unitInfo-croppedQueue-maxBuildingLevel", quantity, queueSizeLimit, totalQueue, availableCount)
                    : Localizer.Instance.Localize("forms-unitInfo-croppedQueue-nonMaxBuildingLevel", quantity, queueSizeLimit, totalQueue, availableCount, this._targetBuildingType.Name);

                AppViewModel.Dialogs.OpenMessageBox(message, DialogResult.Ok | DialogResult.Cancel, true, result =>
                {
                    if (result == DialogResult.Ok)
                    {
                        ExecuteCommand(SceneObjectFactory.MakeBuyingTroops(this.CurrentUnitType, availableCount));
                    }
                });
            }
        }

        /// <summary>
        /// Called when the order would exceed the time limit. It computes how many units still fit
        /// in the remaining time and offers to buy that many.
        /// </summary>
        private void ProcessTrainingTimeOverhead(int quantity)
        {
            int count;
            TimeSpan totalQueue;
            bool isMaxLevel;
            TimeSpan timeLimit;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                totalQueue = user.Troops.Factory.GetGroupQueueTime(this.CurrentUnitType.TroopsInfo.GroupId);

                var building = user.Sector.GetBuildingByType(this._targetBuildingType.Id);

                isMaxLevel = building != null && building.Level == building.MaxLevel;
                timeLimit = this.GetTimeLimit(user);
                var availableTime = timeLimit - totalQueue;
                // Example: limit 8h (28800s) with 3h queued leaves 18000s; at 600s per unit,
                // (18000 - 1) / 600 = 29.998 truncates to 29. The minus one means an order that
                // would exactly fill the remaining time is cut by one unit.
                count = (int)((availableTime.TotalSeconds - 1) / this.UnitTrainingTime);
            }

            if (count <= 0)
            {
                var message = isMaxLevel
                    ? Localizer.Instance.Localize("forms-unitInfo-fullQueueAler-maxLevelReached")
                    : Localizer.Instance.Localize("forms-unitInfo-fullQueueAlert", this._targetBuildingType.Name);
                AppViewModel.Dialogs.OpenMessageBox(message);
            }
            else
            {
                string alertMessage;
                var formatedLimit = FormatHelper.GetDateTimeString(timeLimit, DateFormatModes.Short, false, true, false, false);
                var formatedQueue = FormatHelper.GetDateTimeString(totalQueue, DateFormatModes.Short, false, true, false, false);
                if (isMaxLevel)
                {
                    alertMessage = Localizer.Instance.Localize("forms-unitInfo-trainingTimeLimitExceededAlert-maxLevelReached", quantity, formatedLimit, formatedQueue, count);
                }
                else
                {
                    alertMessage = Localizer.Instance.Localize("forms-unitInfo-trainingTimeLimitExceededAlert", quantity, this._targetBuildingType.Name, formatedLimit, formatedQueue, count);
                }

                AppViewModel.Dialogs.OpenMessageBox(
                    alertMessage,
                    DialogResult.Ok | DialogResult.Cancel,
                    true,
                    result =>
                    {
                        if (result == DialogResult.Ok)
                        {
                            // Buys the trimmed count only when the user confirms with Ok; Cancel
                            // leaves the order untouched.
                            ExecuteCommand(SceneObjectFactory.MakeBuyingTroops(this.CurrentUnitType, count));
                        }
                    });
            }
        }

        /// <summary>
        /// A zero time limit means no limit, so the check returns false. Otherwise the new training
        /// time plus the time already queued must stay at or under the limit.
        /// </summary>
        protected bool IsTimeLimitExceeded(UserReadGuard user, TimeSpan fullTrainingTime)
        {
            var timeLimitSeconds = GetTimeLimit(user);

            if (MathHelper.IsZero(timeLimitSeconds.TotalMilliseconds))
            {
                return false;
            }

            var orderQueueWorkingTime = user.Troops.Factory.GetGroupQueueTime(this.CurrentUnitType.TroopsInfo.GroupId);

            return fullTrainingTime + orderQueueWorkingTime > timeLimitSeconds;
        }

        /// <summary>
        /// Counts queued units across all of the group's orders, treating a missing order list as
        /// empty, and adds the requested count.
        /// </summary>
        protected bool IsQueueLimitExceeded(UserReadGuard user, long count)
        {
            var queueSizeLimit = this.GetQueueSizeLimit(user);
            if (queueSizeLimit <= 0)
            {
                return false;
            }

            var orders = user.Troops.Factory.GetAllOrders(this.CurrentUnitType.TroopsInfo.GroupId);
            var totalQueue = orders == null ? 0 : orders.Sum(order => order.TotalCount);

            return count + totalQueue > queueSizeLimit;
        }

        /// <summary>
        /// Opens the unit shop on its queue tab once the buy command starts.
        /// </summary>
        private static void ExecuteCommand(SceneObject so)
        {
            var command = new BuyTroopsCmd(so);
            command.IfStarting(cmd =>
            {
                AppViewModel.Forms.Open(FormType.UnitShopForm, new UnitShopBaseContext.State(UnitShopBaseContext.Tab.Queue));
            }).Execute();
        }

        /// <summary>
        /// Rounds before comparing, so a fractional slider value steps to the next whole unit and
        /// stops at MaxUnitQuantity.
        /// </summary>
        protected override void IncreaseValue()
        {
            var count = Math.Round(this.SliderSelectorValue.Value);
            if (count >= this.MaxUnitQuantity.Value)
            {
                return;
            }

            this.SliderSelectorValue.Set(++count);
        }

        protected override void DecreaseValue()
        {
            var count = (int)Math.Round(this.SliderSelectorValue.Value);
            // Decreasing is blocked at the minimum and whenever the range is 0..1.
            if (count <= this.MinUnitQuantity.Value || this.MaxUnitQuantity.Value == 0 || this.MaxUnitQuantity.Value == 1)
            {
                return;
            }

            this.SliderSelectorValue.Set(--count);
        }

        /// <summary>
        /// Order matters: missing resources show the purchase popup first. After that, the time
        /// limit is checked before the queue size limit, so at most one dialog or purchase results.
        /// </summary>
        protected override void BuyUnits()
        {
            var recruitUnitResourcesRequired = this.CurrentUnitCost.Clone();

            if (this.InputSelectorValue == null)
            {
                return;
            }

            var count = this.InputSelectorValue.Value;
            recruitUnitResourcesRequired.Scale(count);

            // Without a unit type the context is marked dirty so the form can be rebuilt, and
            // nothing is bought.
            if (this.CurrentUnitType == null)
            {
                this.MarkAsDirty();
                return;
            }

            var so = SceneObjectFactory.MakeBuyingTroops(this.CurrentUnitType, count);
            if (MiniBankHelper.TryOpenMissingResourcesPopup(recruitUnitResourcesRequired) || so == null)
            {
                return;
            }

            // When the count is zero, the app is not active, or no target building was found, the
            // method ends without buying.
            if (count != 0 && this.CurrentUnitType.TroopsInfo != null && AppModel.IsActive &&
                this._targetBuildingType != null)
            {
                // False means IsTimeLimitExceeded returned true, so the order is trimmed to the
                // time that remains.
                if (!this.TrainingTimeLimitExceeded)
                {
                    this.ProcessTrainingTimeOverhead(count);
                }
                else if (this.QueueSizeLimitExceeded)
                {
                    this.ProcessQueueSizeOverhead(count);
                }
                else
                {
                    ExecuteCommand(so);
                }
            }
        }
    }
}
