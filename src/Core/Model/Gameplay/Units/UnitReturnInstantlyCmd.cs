/*
 * Buys an instant return for one of the user's units that is moving back, at a resource price.
 * Validate finds the unit, computes the price and rejects the call if resources fall short.
 * PreEdit charges the price and sets arrival to the normalized current time. Edit reconciles the
 * price and arrival with the Output and cancels the unit's local notification, and Undo refunds
 * the price and restores the saved arrival.
 */
using System.Linq;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Units
{
    public class UnitReturnInstantlyCmd : UserEditCmd<UnitReturnInstantlyCmd.Input, UnitReturnInstantlyCmd.Output>
    {
        public class Input
        {
            [Json.JsonAttribute("i")]
			public long UnitId;
            [Json.JsonAttribute("t")]
			public long? TargetUserId;
        }

        public class Output
        {
            [Json.JsonAttribute("p")]
			public Resources Price;
            [Json.JsonAttribute("a")]
			public System.DateTime ArrivalTime;
        }

        private Unit _unit;
        private Resources _price;
        private System.DateTime _prevArrivalTime;
        
        public UnitReturnInstantlyCmd(UserRef<Unit> unitRef)
        {
            EventCategory = EventCategory.Units;

            using (var rUser = AppModel.ReadUser())
            {
                var unit = unitRef.Get(rUser);
                Init("UnitReturnInstantly", new Input
                {
                    UnitId = unit.UnitId, 
                    TargetUserId = unit.TargetUserId
                });
            }
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            // Same lookup as the boost command: a positive UnitId matches by id alone; otherwise a
            // non-null, equal TargetUserId is also needed.
            _unit = user.Units.Get().SingleOrDefault(
                u => u.UnitId == input.UnitId
                     && u.StateMovingBack != null
                     && u.OwnerUserId == user.Id
                     && ((input.UnitId > 0)||(u.TargetUserId == input.TargetUserId && input.TargetUserId != null)));

            if (_unit == null)
                throw new ClientLogicException(ErrorCode.Unit_UnitNotFound, "Unit not found or not moving back");

            // Computed once and kept in _price, so PreEdit, Edit and Undo charge or refund the
            // same amount.
            _price = user.Shop.GetInstantUnitReturnPrice(_unit);

            if(!user.Resources.IsEnough(_price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to return unit");
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            user.Resources.Substract(_price);
            if (_unit.StateMovingBack != null)
            {
                // Saved so that Undo can restore the arrival time after the instant return.
                _prevArrivalTime = _unit.StateMovingBack.ArrivalTime;
                _unit.StateMovingBack.ArrivalTime = user.Normalization.Time;
                user.Units.OnUnitStateChanged.Enqueue(_unit);
            }
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {
            // Adds back the difference when the Output price differs: with 100 charged and 80 in
            // the Output, 20 is returned.
            if (_price.NotEquals(output.Price))
            {
                user.Resources.Add(_price.Substract(output.Price));
            }

            if (_unit.StateMovingBack != null)
            {
                _unit.StateMovingBack.ArrivalTime = output.ArrivalTime;
                user.Units.OnUnitStateChanged.Enqueue(_unit);
            }

            // The unit now arrives at once, so its pending local notification is cancelled rather
            // than rescheduled.
            AppModel.LocalNotifications.CancelUnit(_unit.UnitId);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            user.Resources.Add(_price);
            if (_unit.StateMovingBack != null)
            {
                _unit.StateMovingBack.ArrivalTime = _prevArrivalTime;
                user.Units.OnUnitStateChanged.Enqueue(_unit);
            }
            return false;
        }
    }
}
