/*
 * Unit state holding the desired departure time, serialized under JSON key d.
 */
using System;
using Json;

namespace Assets.Core.Model.Gameplay.Units.States
{
    public class UnitStatePendingDepartureBack
    {
        [Json("d")]
        public DateTime DesiredDepartureTime;
    }
}
