/*
 * JSON-serialized state of a moving unit, holding its departure and arrival times, the original
 * travel time, and flags for canceling and hiding in a bunker.
 */
using System;
using Json;

namespace Assets.Core.Model.Gameplay.Units.States
{
    public class UnitStateMoving
    {
        [Json("d")]
        public DateTime DepartureTime;

        [Json("a")]
        public DateTime ArrivalTime;

        [Json("o")]
        public TimeSpan OriginalTravelTime;

        [Json("c")]
        public bool Canceling;

        [Json("h")]
        public bool HideInBunker;
    }
}
