/*
 * Unit state with an optional arrival date, which stays null when unset.
 */
using System;
using Json;

namespace Assets.Core.Model.Gameplay.Units.States
{
    public class UnitStatePendingArrival
    {
        [Json("a")]
        public DateTime? ArrivalDate;
    }
}
