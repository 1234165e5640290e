/*
 * Spends one boost item from the user's black market stock to bring forward the arrival of the
 * user's own army while it moves forward. Validate finds the unit and the item type, throws a
 * ClientLogicException on any failed check, and stores both in fields. PreEdit applies a locally
 * computed arrival, takes the item, and records the previous arrival and the removed item. Edit
 * then replaces the arrival with the one in the server's output, and Undo puts back the saved
 * arrival and item. Because of these fields, the steps depend on running on one command instance.
 */
using System;
using System.Linq;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Json;


namespace Assets.Core.Model.Gameplay.Units
{
    public class ApplyMovementBoostCmd : UserEditCmd<ApplyMovementBoostCmd.Input, ApplyMovementBoostCmd.Output>
    {
        private Unit _unit;
        private BlackMarketItem _itemType;
        private UserBmiData _removedItem;
        private DateTime _prevArrivalTime;

        public class Input
        {
            [JsonAttribute("u")]
            public long UnitId;
            [JsonAttribute("b")]
            public int BoostId;
        }

        public class Output
        {
            [JsonAttribute("a")]
            public DateTime ArrivalTime;
        }

        /// <summary>
        /// Only the unit id and the boost id are sent. The unit reference is resolved against the
        /// read user inside the using block, so the guard is released before Init.
        /// </summary>
        public ApplyMovementBoostCmd(UserRef<Unit> unit, int itemId)
        {
            Input input;
            using (var user = AppModel.ReadUserOrUseCurrent())
                input = new Input { UnitId = unit.Get(user).UnitId, BoostId = itemId };

            Init("UnitManager.ApplyMovementBoost", input);
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            _unit = user.Units.Get().FirstOrDefault(unit => unit.UnitId == input.UnitId);
            // A unit with no remaining time, or without a forward-moving state, is reported as not
            // found rather than as being in the wrong state.
            if (_unit == null || _unit.LeftTime == null || _unit.LeftTime.Value <= TimeSpan.Zero || _unit.StateMovingForward == null)
                throw new ClientLogicException(ErrorCode.Unit_UnitNotFound, "No such unit");

            if (_unit.TroopsPayload == null || _unit.StateMovingForward == null)
                throw new ClientLogicException(ErrorCode.Unit_WrongUnitState, "Boost can be only applied to army moving forvard");

            if (_unit.OwnerUserId != user.Id)
                throw new ClientLogicException(ErrorCode.Unit_UserIsNotUnitOwner, "Cannot boost other users` army");

            _itemType = StaticData.Current.BlackMarketData.GetType(input.BoostId);

            if(_itemType == null)
                throw new ClientLogicException(ErrorCode.Boost_BoostNotFound, "There is no such boost " + input.BoostId);

            if (_itemType.BoostData == null)
                throw new ClientLogicException("Item is not boost " + input.BoostId);

            // A stock of zero or less rejects the request before any item is removed in PreEdit.
            if (user.BlackMarket.GetItemsCount(input.BoostId) <= 0)
                throw new ClientLogicException(ErrorCode.Boost_BoostNotFound, "User has no such boost");

            // Armies carrying support troops accept only boosts flagged for support troops.
            if(_unit.TroopsPayload.HasSupport && !_itemType.BoostData.ApplicableForSupportTroops)
                throw new ClientLogicException(ErrorCode.CooperativeAttack_CantBoostSupportAttack, "Cannot boost support attack");
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            var now = user.Normalization.Time;

            // The remaining hours are multiplied by the item's SpeedUpCoeficient, so a value below
            // 1 shortens the trip. Example: 4 hours left and a coefficient of 0.25 give a
            // predicted arrival 1 hour from now.
            var hoursLeft = _unit.StateMovingForward.ArrivalTime.Subtract(now).TotalHours;
            var result = hoursLeft * _itemType.BoostData.SpeedUpCoeficient;

            _prevArrivalTime = _unit.StateMovingForward.ArrivalTime;
            _unit.StateMovingForward.ArrivalTime = user.Normalization.Time + TimeSpan.FromHours(result);
            _removedItem = user.BlackMarket.RemoveActiveItem(_itemType.Id);
            user.Units.OnUnitStateChanged.Enqueue(_unit);
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {
            // The server's arrival overrides the predicted one, and the unit's local notifications
            // are scheduled from it.
            _unit.StateMovingForward.ArrivalTime = output.ArrivalTime;
            AppModel.LocalNotifications.ScheduleUnit(_unit);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            // Restores the exact arrival and item saved in PreEdit and queues a state change so
            // that listeners see the rollback.
            _unit.StateMovingForward.ArrivalTime = _prevArrivalTime;
			user.BlackMarket.AddItem(_removedItem);
            user.Units.OnUnitStateChanged.Enqueue(_unit);
            return false;
        }
    }
}
