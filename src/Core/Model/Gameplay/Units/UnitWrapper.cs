/*
 * Tracks the current user's moving units and the bookkeeping they drive. It creates and registers
 * units and moves troops and trade goods out of and back into the user's stock as units load,
 * unload and arrive. It also enforces per-user resource-flow limits and daily caravan counters,
 * and keeps the robbery counter with its next-available date. Units live in WorldData.Units, and
 * Add and Remove also queue each unit on OnUnitAdded or OnUnitRemoved. Arrive picks a handler from
 * the payload kind, the movement direction and the current user's role.
 */
namespace Assets.Core.Model.Gameplay.Units {
    using System;
    using System.Collections.Generic;
    using Assets.Core.Model.Common.Errors;
    using Assets.Core.Model.Gameplay.Common;
    using Assets.Core.Model.Gameplay.Effects;
    using Assets.Core.Model.Gameplay.Map;
    using Assets.Core.Model.Gameplay.Static;
    using Assets.Core.Model.Gameplay.Static.Data;
    using Assets.Core.Model.Gameplay.Troops;
    using Assets.Core.Model.Gameplay.Units.Payloads;
    using Assets.Core.Model.Gameplay.Users;
    using Assets.Core.Model.Gameplay.Users.Data;
    using Assets.Core.Model.Gameplay.Vip;

    /// <summary>
    /// Most entry points compare against AppModel.UserId and throw when the current user is neither
    /// the owner nor the target of the unit; UnloadToBunker and Arrive do not make this check.
    /// </summary>
    public class UnitWrapper : UnitWrapperReadOnly {
        public UnitWrapper(User user, UserWrapper wrapper) : base(user, wrapper) {
        }

        /// <summary>
        /// Stored directly in WorldData; RefreshNextAvailableRobberyDate sets it to null once the
        /// robbery counter reaches its limit.
        /// </summary>
        public DateTime? NextAvailableRobberyDate {
            set { WorldData.NextAvailableRobberyDate = value; }
            get { return WorldData.NextAvailableRobberyDate; }
        }

        /// <summary>
        /// When no bunker unit exists, the new one is owned by and targets the current user, so
        /// CreateUnit gives it a negative id. It starts with an empty Bunker-order troops payload,
        /// stays in the sector and goes through Add so the added queue sees it.
        /// </summary>
        public Unit FindOrCreateInBunkerUnit() {
            var unit = this.FindInBunkerUnit();

            if (unit == null) {
                unit = this.CreateUnit(AppModel.UserId, AppModel.UserId);
                unit.SetPayload(new TroopsPayload {Order = TroopsOrderId.Bunker, Troops = new Troops()});
                unit.StayInSector();
                this.Add(unit);
            }

            return unit;
        }

        public Unit CreateUnit(Int64 ownerUserId, Int64 targetUserId, MapObjectTypeId targetTypeId = MapObjectTypeId.UserOrLocation) {
            if (AppModel.UserId != ownerUserId && AppModel.UserId != targetUserId)
                throw new ArgumentException("userId");
            // Ids come from pre-incrementing WorldData.LastUnitId, so with LastUnitId 10 a unit
            // sent by the current user gets 11, while one targeting the current user gets -11.
            var unitId = ++this.WorldData.LastUnitId;
            if (AppModel.UserId == targetUserId)
                unitId = -unitId;
            return new Unit {
                UnitId = unitId,
                OwnerUserId = ownerUserId,
                TargetUserId = targetUserId,
                TargetTypeId = targetTypeId,
            };
        }

        /// <summary>
        /// Steps the counter back by one to undo a CreateUnit increment; nothing checks whether a
        /// unit already holds that id.
        /// </summary>
        public void DecrementLastUnitId() {
            this.WorldData.LastUnitId--;
        }

        /// <summary>
        /// Add and Remove keep WorldData.Units and the notification queues in step; removing a unit
        /// not in the list still enqueues it.
        /// </summary>
        public void Add(Unit unit) {
            this.WorldData.Units.Add(unit);
            this.OnUnitAdded.Enqueue(unit);
        }

        public void Remove(Unit unit) {
            this.WorldData.Units.Remove(unit);
            this.OnUnitRemoved.Enqueue(unit);
        }

        /// <summary>
        /// Attaches both payloads before the shared load path; a null payload is simply skipped
        /// there.
        /// </summary>
        public void Load(Unit unit, TroopsPayload troopsPayload, TradingPayload tradingPayload, Troops bunkerTroops = null) {
            if (AppModel.UserId != unit.OwnerUserId && AppModel.UserId != unit.TargetUserId) {
                throw new InvalidOperationException("Unable to load unit");
            }

            unit.TroopsPayload = troopsPayload;
            unit.TradingPayload = tradingPayload;
            this.Load(unit, bunkerTroops);
        }

        /// <summary>
        /// Loading takes the payloads out of the user's stock: troops leave the sector troops,
        /// trading resources are subtracted and any drawing part is removed. The bunkerTroops share
        /// of the payload is not taken from the sector.
        /// </summary>
        public void Load(Unit unit, Troops bunkerTroops = null) {
            if (AppModel.UserId != unit.OwnerUserId && AppModel.UserId != unit.TargetUserId) {
                throw new InvalidOperationException("Unable to load unit");
            }

            if (unit.TroopsPayload != null) {
                this.LoadInfo(unit.TroopsPayload, bunkerTroops);
            }
            if (unit.TradingPayload != null) {
                this.LoadInfo(unit.TradingPayload);
            }
        }

        /// <summary>
        /// Reverse of Load; resources carried in a troops payload are credited as well and must
        /// pass the UnloadResources checks.
        /// </summary>
        public void Unload(Unit unit) {
            if (AppModel.UserId != unit.OwnerUserId && AppModel.UserId != unit.TargetUserId) {
                throw new InvalidOperationException("Unable to unload unit");
            }

            if (unit.TroopsPayload != null) {
                this.UnloadInfo(unit.TroopsPayload);
                if (unit.TroopsPayload.Resources != null) {
                    this.UnloadResources(unit.TroopsPayload.Resources);
                }
            }
            if (unit.TradingPayload != null) {
                this.UnloadInfo(unit.TradingPayload);
            }
        }

        /// <summary>
        /// Unlike Unload, troops are added through AddTroops(..., true) rather than to the sector
        /// troops. Payloads are reset so the unit carries nothing afterwards, and a trading payload
        /// is not credited here.
        /// </summary>
        public void UnloadToBunker(Unit unit) {
            if (unit.TroopsPayload != null) {
                this.User.Troops.AddTroops(unit.TroopsPayload.Troops, true);
                if (unit.TroopsPayload.Resources != null) {
                    this.UnloadResources(unit.TroopsPayload.Resources);
                }

                unit.ResetPayloads();
            }
        }

        public void UnloadResources(Resources resources) {
            // Rejects null input, any negative amount, and negative money checked on its own.
            if (resources == null || resources.IsNegative() || resources.Money < 0) {
                throw new ArgumentException("resources");
            }
            this.User.Resources.Add(resources);
        }

        public void LoadInfo(TradingPayload payload) {
            if (payload == null) {
                throw new ArgumentNullException(nameof(payload));
            }
            if (payload.Resources != null) {
                this.User.Resources.Substract(payload.Resources);
            }
            if (payload.DrawingPart != null) {
                this.User.Drawings.RemoveDrawingPart(payload.DrawingPart);
            }
            // A count of 0 means not yet computed, so a preset caravan count and its speed are
            // kept as given.
            if (payload.NumberOfCaravans == 0) {
                payload.NumberOfCaravans = this.GetCaravanUsage(payload);
                payload.CaravanSpeed = this.ConstructionData.CaravanSpeed;
            }
        }

        /// <summary>
        /// A Return order is rejected with the same exception as a null payload.
        /// </summary>
        public void LoadInfo(TroopsPayload payload, Troops bunkerTroops = null) {
            if (payload == null || payload.Troops == null || payload.Order == TroopsOrderId.Return) {
                throw new ArgumentNullException(nameof(payload));
            }
            // Works on a copy so subtracting bunkerTroops leaves the payload intact. For example,
            // 10 payload troops with 4 already in the bunker removes only 6 from the sector
            // troops.
            var t = new Troops(payload.Troops);
            if (bunkerTroops != null) {
                t.RemoveTroops(bunkerTroops);
            }
            this.User.Troops.RemoveSectorTroops(t);
        }

        public void UnloadInfo(TroopsPayload payload) {
            if (payload == null || payload.Troops == null) {
                throw new ArgumentNullException(nameof(payload));
            }
            this.User.Troops.AddSectorTroops(payload.Troops);
        }

        public void UnloadInfo(TradingPayload payload) {
            if (payload == null) {
                throw new ArgumentNullException(nameof(payload));
            }

            // Negative resources are not credited back, though the drawing part still is.
            if (payload.Resources != null && !payload.Resources.IsNegative()) {
                this.User.Resources.Add(payload.Resources);
            }
            if (payload.DrawingPart != null) {
                this.User.Drawings.AddDrawingPart(payload.DrawingPart);
            }
        }

        /// <summary>
        /// Acts only on the current user's own return units that hold StatePendingDepartureBack;
        /// any other unit returns without touching flows.
        /// </summary>
        public void Sent(Unit unit) {
            if (unit.OwnerUserId != AppModel.UserId || unit.StatePendingDepartureBack == null ||
                unit.TroopsPayload == null || unit.TroopsPayload.Order != TroopsOrderId.Return) {
                return;
            }

            // Remove existing units with same target, but without state (waiting in sector)
            // If return unit matches it by target and currently it do not have state (i.e. waiting in the sector)
            // it means that these troops were merged with this waiting in sector troops upon arrival

            var units = this.FindInSectorUnits();
            // Only the first in-sector unit matching owner and target is handled, because of the
            // break. Its troops are reduced by the returning troops, and it is removed and
            // announced only if that leaves it empty.
            foreach (var item in units) {
                if (item.TargetUserId == unit.TargetUserId &&
                    item.OwnerUserId == unit.OwnerUserId) {
                    if (!item.TroopsPayload.Troops.IsEmpty) {
                        item.TroopsPayload.Troops.RemoveTroops(unit.TroopsPayload.Troops);
                        if (item.TroopsPayload.Troops.IsEmpty) {
                            this.WorldData.Units.Remove(item);
                            this.OnUnitRemoved.Enqueue(item);
                        }
                    }
                    break;
                }
            }

            this.Send_ResourceFlow(unit);
        }

        /// <summary>
        /// Flows are only tracked between users and only for trading units moving forward that are
        /// not offers. The sender's flow moves negative and the receiver's positive. The receiving
        /// side is "safe": going over the limit does not throw but shrinks the incoming resources
        /// instead.
        /// </summary>
        private void Send_ResourceFlow(Unit unit) {
            if (unit.TargetIsLocation) {
                return;
            }

            var isSend = AppModel.UserId == unit.OwnerUserId;
            var isSafe = !isSend;
            // The flow is always keyed by the other party of the transfer.
            var userId = !isSend ? unit.OwnerUserId : unit.TargetUserId;

            if (unit.TradingPayload != null && unit.TradingOfferPayload == null && unit.StateMovingForward != null) {
                var flow = this.GetOrAddResourcesFlow(userId);

                // Drawing-only caravans are counted here because the null-resources return below
                // would otherwise skip them.
                if (isSend && unit.TradingPayload.DrawingPart != null && unit.TradingPayload.Resources == null) {
                    this.UpdateCaravansCounter(flow, unit.TradingPayload);
                }

                if (unit.TradingPayload.Resources == null)
                    return;

                // Scale by -1 turns a send of 300 into -300, and the flow change is the signed sum
                // of money, uranium and titanite.
                var res = Resources.Scale(unit.TradingPayload.Resources, (isSend ? -1 : 1));
                var leftCapacity = this.ChangeResourcesFlow(flow, res.Money + res.Uranium + res.Titanite, isSafe);
                if (leftCapacity < 0) {
                    if (isSafe) {
                        // Only the receiver truncates; a sender over the limit has already thrown
                        // inside ChangeResourcesFlow.
                        TruncateResources(unit.TradingPayload.Resources, leftCapacity);
                    }
                }
                // Resource caravans are counted after the flow check, so a limit exception leaves
                // the daily counters unchanged.
                if (isSend && unit.TradingPayload.Resources != null) {
                    this.UpdateCaravansCounter(flow, unit.TradingPayload);
                }
            }
        }

        public Boolean CanSendResources(Int64 userId) {
            var userResFlow = this.GetOrAddResourcesFlow(userId);
            var resourcesFlowLimit = StaticData.Current.KnownUsersData.UserResourcesFlowLimit;
            // Sending is allowed while the balance is above -limit, and robbing below requires it
            // to be under +limit. Both use the flow value at the current normalization time.
            return userResFlow.GetResources(this.User.Normalization.Time) > -resourcesFlowLimit;
        }

        public Boolean CanRobResources(Int64 userId) {
            var userResFlow = this.GetOrAddResourcesFlow(userId);
            var resourcesFlowLimit = StaticData.Current.KnownUsersData.UserResourcesFlowLimit;
            return userResFlow.GetResources(this.User.Normalization.Time) < resourcesFlowLimit;
        }

        /// <summary>
        /// New flows are inserted at the front and the list is trimmed from the end, so the
        /// earliest-created flows are dropped first along with their caravan counters.
        /// </summary>
        protected UserResourceFlow GetOrAddResourcesFlow(Int64 userId) {
            var flow = this.GetResourcesFlow(userId);
            if (flow == null) {
                flow = new UserResourceFlow() {
                    UserId = userId
                };
                this.WorldData.ResourcesFlow.Insert(0, flow);
                this.ShrinkResourcesFlowIfNeeded();
            }
            return flow;
        }

        private UserResourceFlow GetResourcesFlow(Int64 userId) {
            foreach (var flow in this.WorldData.ResourcesFlow) {
                if (flow.UserId == userId)
                    return flow;
            }
            return null;
        }

        private void ShrinkResourcesFlowIfNeeded() {
            var resourcesFlowItemsLimit = StaticData.Current.KnownUsersData.ResourcesFlowItemsLimit;

            while (this.WorldData.ResourcesFlow.Count > resourcesFlowItemsLimit) {
                // Removing at index limit drops the first entry past the limit each pass until
                // exactly limit entries remain.
                this.WorldData.ResourcesFlow.RemoveAt(resourcesFlowItemsLimit);
            }
        }

        /// <summary>
        /// Drawing caravans count only against the total daily limit, while resource caravans count
        /// against both the total and the per-user limit. All checks run before any increment, so a
        /// thrown limit changes nothing.
        /// </summary>
        public void UpdateCaravansCounter(UserResourceFlow flow, TradingPayload tradingPayload) {
            var data = StaticData.Current.KnownUsersData;

            var isResources = tradingPayload.Resources != null;
            if (!isResources) {
                if (this.WorldData.DrawingCaravansSentToday >= data.DrawingCaravansTotalDailyLimit) {
                    throw new ClientLogicException(ErrorCode.UserResourceFlow_DrawingCaravansTotalDailyLimitReached,
                        "Drawing caravans total daily limit reached");
                }
                this.WorldData.DrawingCaravansSentToday++;
            }
            else {
                if (this.WorldData.ResourceCaravansSentToday >= data.ResourceCaravansTotalDailyLimit) {
                    throw new ClientLogicException(ErrorCode.UserResourceFlow_ResourceCaravansTotalDailyLimitReached,
                        "Resource caravans total daily limit reached");
                }
                if (flow.ResourceCaravansSentToday >= data.ResourceCaravansUserDailyLimit) {
                    throw new ClientLogicException(ErrorCode.UserResourceFlow_ResourceCaravansUserDailyLimitReached,
                        "Resource caravans user daily limit reached");
                }
                this.WorldData.ResourceCaravansSentToday++;
                flow.ResourceCaravansSentToday++;
            }
        }

        /// <summary>
        /// With limit 1000 and balance 900, receiving 300 gives leftCapacity 1000 - |1200| = -200.
        /// Safe mode adds 300 and then -200, clamping the flow at 1000. A negative sum gets +200
        /// instead, clamping at -1000. Unsafe mode throws before changing the flow.
        /// </summary>
        public Double ChangeResourcesFlow(UserResourceFlow flow, Double resources, Boolean safe) {
            var normalizationTime = this.User.Normalization.Time;
            var resourcesFlowLimit = StaticData.Current.KnownUsersData.UserResourcesFlowLimit;

            var userResources = flow.GetResources(normalizationTime);

            var leftCapacity = resourcesFlowLimit - Math.Abs(userResources + resources);
            if (!safe && leftCapacity < 0) {
                throw new ClientLogicException(ErrorCode.UserResourceFlow_LimitReached, "User resource flow limit reached");
            }

            flow.AddResources(normalizationTime, resources);
            if (leftCapacity < 0) {
                flow.AddResources(normalizationTime, userResources + resources < 0 ? -leftCapacity : leftCapacity);
            }
            return leftCapacity;
        }

        /// <summary>
        /// With capacity 300 and limitLeft -200, the coefficient is (300 - 200) / 300 = 1/3, so the
        /// resources shrink to a third. A coefficient below 0 scales them to nothing, and the
        /// coefficient is returned unclamped.
        /// </summary>
        public static Double TruncateResources(Resources res, Double limitLeft) {
            Double capacity = res.Capacity();
            Double coefficient = (capacity + limitLeft) / capacity;
            res.Scale(coefficient < 0 ? 0 : coefficient);
            return coefficient;
        }

        public void IncIncomingResourcesCounter(Resources resources) {
            WorldData.IncomingResourcesToday.Add(resources);
        }

        public void DecIncomingResourcesCounter(Resources resources) {
            WorldData.IncomingResourcesToday.Substract(resources);
        }

        /// <summary>
        /// Branches are tried in order and the first match wins; a unit matching none throws. A
        /// unit counts as the current user's target only when TargetTypeId is UserOrLocation.
        /// "Support" means the user is neither owner nor target but the troops payload is supported
        /// by them.
        /// </summary>
        public void Arrive(Unit unit) {
            var isTradingPayload = (unit.TradingPayload != null);
            var isTroopsPayload = (unit.TroopsPayload != null);
            var isMovingForward = (unit.StateMovingForward != null);
            var isMovingBack = (unit.StateMovingBack != null);

            var isUnitOwner = (AppModel.UserId == unit.OwnerUserId);
            var isUnitTarget = (AppModel.UserId == unit.TargetUserId) && (unit.TargetTypeId == MapObjectTypeId.UserOrLocation);
            var isUnitSupport = !isUnitOwner && !isUnitTarget && isTroopsPayload && unit.TroopsPayload.IsSupportedBy(AppModel.UserId);

            if (isTradingPayload && isMovingBack && isUnitOwner && !isUnitTarget) {
                this.TradingMovingBackOwner(unit);
                return;
            }
            if (isTradingPayload && isMovingForward && isUnitOwner && !isUnitTarget) {
                this.TradingMovingForwardOwner(unit);
                return;
            }
            if (isTradingPayload && isMovingForward && isUnitTarget) {
                this.TradingMovingForwardTarget(unit);
                return;
            }

            if (isTroopsPayload && isMovingBack && isUnitOwner) {
                this.TroopsMovingBackOwner(unit);
                return;
            }
            if (isTroopsPayload && isMovingBack && isUnitTarget) {
                this.TroopsMovingBackTarget(unit);
                return;
            }
            if (isTroopsPayload && isMovingForward && (isUnitOwner || isUnitSupport) && !isUnitTarget) {
                this.TroopsMovingForwardOwner(unit);
                return;
            }
            if (isTroopsPayload && isMovingForward && isUnitTarget) {
                this.TroopsMovingForwardTarget(unit);
                return;
            }

            throw new ArgumentException(nameof(unit));
        }

        private void TradingMovingBackOwner(Unit unit) {
            this.Unload(unit);
            this.Remove(unit);
        }

        /// <summary>
        /// The owner's side of a delivered trade flushes the goods and turns the unit around. A
        /// trip from 10:00 to 10:30 starts back at 10:30 with the same 30-minute duration.
        /// </summary>
        private void TradingMovingForwardOwner(Unit unit) {
            unit.FlushTradingPayload();
            unit.MoveBack(unit.StateMovingForward.ArrivalTime,
                unit.StateMovingForward.ArrivalTime - unit.StateMovingForward.DepartureTime, false);
        }

        private void TradingMovingForwardTarget(Unit unit) {
            this.Unload(unit);
            this.Remove(unit);
        }

        private void TroopsMovingBackOwner(Unit unit) {
            var autoMoveTroopBunkerEffect = this.User.Effect.IsActiveEffectForCurrentUser(
                EffectTypeId.UserAutoMoveTroopsBunker);
            var isBunkerTroops = unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Bunker;

            // Since && binds tighter than ||, the auto-move effect sends troops to the bunker only
            // when they were not already Bunker-order troops.
            if (unit.StateMovingBack.HideInBunker || this.User.Map.StateId != MapStateId.Active ||
                autoMoveTroopBunkerEffect && !isBunkerTroops) {
                this.UnloadToBunker(unit);
            }
            else {
                this.Unload(unit);
            }
            this.Remove(unit);
        }

        private void TroopsMovingForwardOwner(Unit unit) {
            unit.WaitArrival();
        }

        /// <summary>
        /// Bunker-order troops arriving at the current user either merge into the existing bunker
        /// unit or stay and become it; other orders wait for arrival handling.
        /// </summary>
        private void TroopsMovingForwardTarget(Unit unit) {
            var troopsPayload = unit.TroopsPayload;
            if (troopsPayload.Order != TroopsOrderId.Bunker) {
                unit.WaitArrival();
            }
            else {
                var bunkerUnit = this.FindInBunkerUnit();
                if (bunkerUnit == null) {
                    unit.StayInSector();
                }
                else {
                    bunkerUnit.MergeTroopsPayload(unit.TroopsPayload);
                    this.Remove(unit);
                }
            }
        }

        /// <summary>
        /// On the target side a returning unit is just dropped; stock changes happen on the owner's
        /// side.
        /// </summary>
        private void TroopsMovingBackTarget(Unit unit) {
            this.Remove(unit);
        }

        public Int32 GetCaravanUsage(TradingPayload tradingUnitInfo) {
            // A drawing part takes one caravan regardless of any resources also attached.
            if (tradingUnitInfo.DrawingPart != null) {
                return 1;
            }
            if (tradingUnitInfo.Resources != null) {
                return this.GetCaravanUsage(tradingUnitInfo.Resources);
            }
            return 0;
        }

        public Int32 GetCaravanUsage(Resources res) {
            var total = res.GetAny();
            // A near-zero total needs no caravan. Otherwise the count is rounded up: a total of
            // 2500 with capacity 1000 gives ceil(2.5) = 3.
            return Math.Abs(total) < Double.Epsilon ? 0 : (Int32)Math.Ceiling(total / this.ConstructionData.CaravanCapacity);
        }

        /// <summary>
        /// The date is refreshed before the cap is applied. Reaching the limit clears the date, and
        /// the counter is then clamped to the limit.
        /// </summary>
        public void IncRobberyCounter(Boolean needRefresh = false) {
            var robberyLimit = this.GetCurrentUserRobberyLimit();
            this.WorldData.RobberyCounter++;
            this.RefreshNextAvailableRobberyDate(robberyLimit);

            if (this.WorldData.RobberyCounter >= robberyLimit) {
                this.WorldData.RobberyCounter = robberyLimit;
            }
        }

        /// <summary>
        /// Consumes one robbery and returns whether it was allowed. At 0 with a pending date it
        /// refuses. At 0 with no date, the counter is first refilled to the limit and then
        /// decremented, so it never drops below 0.
        /// </summary>
        public Boolean DecRobberyCounter(DateTime time) {
            var robberyLimit = this.GetCurrentUserRobberyLimit();
            if (this.WorldData.RobberyCounter <= 0) {
                if (this.WorldData.NextAvailableRobberyDate != null) {
                    return false;
                }
                this.WorldData.RobberyCounter = robberyLimit;
            }
            this.WorldData.RobberyCounter--;
            if (this.WorldData.RobberyCounter < 0) {
                this.WorldData.RobberyCounter = 0;
            }

            this.RefreshNextAvailableRobberyDate(robberyLimit);
            return true;
        }

        public void RefreshNextAvailableRobberyDate() {
            this.RefreshNextAvailableRobberyDate(this.GetCurrentUserRobberyLimit());
        }

        /// <summary>
        /// With limit 4 each charge takes 24 / 4 = 6 hours. With no date the next one is now plus 6
        /// hours. A date still in the future is kept unchanged, and a date already passed is moved
        /// 6 hours on from itself rather than from now.
        /// </summary>
        public void RefreshNextAvailableRobberyDate(Int32 robberyLimit) {
            if (this.WorldData.RobberyCounter >= robberyLimit) {
                this.WorldData.NextAvailableRobberyDate = null;
                return;
            }

            var timeNow = this.User.Normalization.Time;
            var time = this.WorldData.NextAvailableRobberyDate == null
                ? timeNow.AddHours(24.0 / robberyLimit)
                : this.WorldData.NextAvailableRobberyDate.Value.AddHours(24.0 / robberyLimit);

            if (this.WorldData.NextAvailableRobberyDate != null && time > this.WorldData.NextAvailableRobberyDate
                && this.WorldData.NextAvailableRobberyDate > timeNow) {
                return;
            }

            this.WorldData.NextAvailableRobberyDate = time;
        }

        /// <summary>
        /// Saves the previous dates into state for UndoRefreshNextAvailableDateByVip. The robbery
        /// date is recomputed only when IsCheatGrabFixed is on and the VIP level grants a robbery
        /// bonus, and the activation time is then stamped.
        /// </summary>
        public void RefreshNextAvailableDateByVip(VipUndoState state) {
            var vipLevel = this.User.Vip.VipLevel;
            var vipLevelInfo = StaticData.Current.VipData.GetVipLevelInfo(vipLevel);

            state.PrevLastDateVipActivatorUsed = this.WorldData.LastTimeVipActivatorUsed;
            state.PrevNextAvailableRobberyDate = this.WorldData.NextAvailableRobberyDate;

            if (AppModel.Settings.Features.IsCheatGrabFixed && vipLevelInfo != null && vipLevelInfo.RobberyCountBonus != 0) {
                this.User.Units.RefreshNextAvailableRobberyDate();
            }

            this.WorldData.LastTimeVipActivatorUsed = this.User.Normalization.Time;
        }

        public void UndoRefreshNextAvailableDateByVip(VipUndoState state) {
            this.WorldData.LastTimeVipActivatorUsed = state.PrevLastDateVipActivatorUsed;
            this.WorldData.NextAvailableRobberyDate = state.PrevNextAvailableRobberyDate;
        }

        /// <summary>
        /// With IsCheatGrabFixed off, the static base limit is used as is. Otherwise VIP and
        /// experience bonuses are added when their data is present, so base 5 with a VIP bonus of 2
        /// and an experience bonus of 1 gives 8.
        /// </summary>
        public Int32 GetCurrentUserRobberyLimit() {
            if (!AppModel.Settings.Features.IsCheatGrabFixed) {
                return StaticData.Current.KnownUsersData.UserRobberyLimit;
            }

            var knownUsersData = StaticData.Current.KnownUsersData;
            var userRobberyLimit = knownUsersData.UserRobberyLimit;

            if (this.User.Vip.HasData) {
                userRobberyLimit += this.User.Vip.GetRobberyCounterBonus();
            }

            if (this.User.Skills.HasSkillData) {
                userRobberyLimit += this.User.Experience.GetAdditionalRobberyCountBonus();
            }

            return userRobberyLimit;
        }
    }
}
