/*
 * Serialized dynamic mine settings: a revision, per-type mine info keyed by int, the mining delay
 * and free-mine inactivity timeout in hours, and a default limit on occupied mines.
 */
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Locations.DynamicMines
{
    public class DynamicMinesConfiguration
    {
        [Json.Json("r")]
        public long Revision;
        [Json.Json("m")]
        public Dictionary<int, MineTypeInfo> MineTypeInfos;
        [Json.Json("d")]
        public double MiningDelayHours;
        [Json.Json("f")]
        public double FreeMineInactivityTimeoutHours;
        [Json.Json("o")]
        public int OccupiedMinesDefaultLimit;
    }
}
