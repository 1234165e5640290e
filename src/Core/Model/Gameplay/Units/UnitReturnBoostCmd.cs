/*
 * Spends one owned black-market boost item to bring a returning unit's arrival time forward.
 * Validate stores the unit and item in fields that PreEdit and Undo read, so it must run first.
 * PreEdit applies the boost locally and saves the previous arrival time and the removed item. Edit
 * takes the arrival time from the Output and schedules a notification, and Undo puts back both the
 * item and the old time.
 */
using System;
using System.Linq;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Units
{
    public class UnitReturnBoostCmd : UserEditCmd<UnitReturnBoostCmd.Input, UnitReturnBoostCmd.Output>
    {
        public class Input
        {
            [Json.JsonAttribute("i")]
			public long UnitId;
            [Json.JsonAttribute("t")]
			public long? TargetUserId;
            [Json.JsonAttribute("b")]
			public int BlackMarketItemId;
        }

        public class Output
        {
            [Json.JsonAttribute("p")]
			public Resources Price;
            [Json.JsonAttribute("a")]
			public DateTime ArrivalTime;
        }

        private Unit _unit;
        private BlackMarketItem _item;
        private UserBmiData _removedItem;
        private DateTime _prevArrivalTime;

        /// <summary>
        /// Captures the unit's id and target user id so that Validate can find the same unit again.
        /// </summary>
        public UnitReturnBoostCmd(UserRef<Unit> unitRef, int blackMarketItemId)
        {
            EventCategory = EventCategory.Units;

            using(var rUser = AppModel.ReadUserOrUseCurrent())
            {
                var unit = unitRef.Get(rUser);
                Init("UnitReturnBoost", new Input{UnitId = unit.UnitId,TargetUserId = unit.TargetUserId, BlackMarketItemId = blackMarketItemId});
            }
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            // Matches at most one owned unit that is moving back. A positive UnitId matches by id
            // alone; otherwise TargetUserId must also be non-null and equal, so UnitId -3 with a
            // null TargetUserId never matches. SingleOrDefault throws if several units match.
            _unit = user.Units.Get().SingleOrDefault(
                u => u.UnitId == input.UnitId
                     && u.StateMovingBack != null
                     && u.OwnerUserId == user.Id
                     && ((input.UnitId > 0)||(u.TargetUserId == input.TargetUserId && input.TargetUserId != null)));

            if (_unit == null)
                throw new ClientLogicException(ErrorCode.Unit_UnitNotFound, "Unit not found or not moving back");

            _item = StaticData.Current.BlackMarketData.GetType(input.BlackMarketItemId);

            if (_item == null)
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindItem, "Invalid item type");

            if (_item.BoostData == null)
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotActivateBoughtItem, "The item is not boost item");

            // At least one owned copy of this item type is required, because PreEdit removes one.
            if (user.BlackMarket.GetItemsCount(input.BlackMarketItemId) <= 0)
                throw new ClientLogicException(ErrorCode.BlackMarket_CannotFindBoughtItem, "There is no item with such id");
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            _prevArrivalTime = _unit.StateMovingBack.ArrivalTime;
            
            var boostTimeSpan = TimeSpan.FromSeconds(_item.BoostData.TimeSeconds);
            var newTime = _prevArrivalTime.Subtract(boostTimeSpan);
            _removedItem = user.BlackMarket.RemoveActiveItem(input.BlackMarketItemId);
            
            // Never earlier than the normalized current time: an arrival of 12:10 with a
            // 600-second boost becomes 12:00, but if the normalized time is 12:05 the arrival
            // becomes 12:05.
            _unit.StateMovingBack.ArrivalTime =  newTime > user.Normalization.Time ? newTime : user.Normalization.Time;
            user.Units.OnUnitStateChanged.Enqueue(_unit);
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {
            // Replaces the local estimate made in PreEdit.
            _unit.StateMovingBack.ArrivalTime = output.ArrivalTime;
            user.Units.OnUnitStateChanged.Enqueue(_unit);

            AppModel.LocalNotifications.ScheduleUnit(_unit);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            user.BlackMarket.AddItem(_removedItem);
            _unit.StateMovingBack.ArrivalTime = _prevArrivalTime;
            user.Units.OnUnitStateChanged.Enqueue(_unit);
            return false;
        }
    }
}
