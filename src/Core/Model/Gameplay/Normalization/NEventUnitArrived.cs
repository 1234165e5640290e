/*
 * Handles a unit's arrival by posting a notification for reaching its target or returning to its
 * owner. The unit is then marked arrived and a state change is queued.
 */
using Assets.Core.Model.Gameplay.Units;

namespace Assets.Core.Model.Gameplay.Normalization
{
    public class NEventUnitArrived : NEvent
    {
        readonly Unit _unit;

        public NEventUnitArrived(Unit unit, System.DateTime time)
            : base(time)
        {
            _unit = unit;
        }

        protected override void PostProcess(UserEditGuard user, System.DateTime fromTime)
        {
            // Both moving states are read before Arrive is called; each is checked separately.
            if (_unit.StateMovingForward != null)
                user.Notifications.UnitArrivedToTarget(_unit, Time);

            if (_unit.StateMovingBack != null)
                user.Notifications.UnitArrivedToOwner(_unit, Time);

            user.Units.Arrive(_unit);
            user.Units.OnUnitStateChanged.Enqueue(_unit);
        }
    }
}
