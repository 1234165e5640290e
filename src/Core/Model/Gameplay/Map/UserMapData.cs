/*
 * Per-user map state stored under short JSON keys: last teleportation and random teleportation
 * times, and the map V2 state.
 */
using System;
using Assets.Core.Model.Gameplay.Normalization;

namespace Assets.Core.Model.Gameplay.Map
{
    public class UserMapData
    {
        [Json.Json("l")] public System.DateTime?  LastTeleportationTime;
        [Json.Json("r")] public System.DateTime?  LastRandomTeleportationTime;
        [Json.Json("s")] public MapV2StateId      V2State;
    }
}
