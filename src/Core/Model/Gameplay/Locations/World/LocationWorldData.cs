/*
 * Serialized world state of a location: its units and a LastUnitId counter.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Units;
using Json;

namespace Assets.Core.Model.Gameplay.Locations.World
{
    public class LocationWorldData
    {
        [JsonAttribute("i")]
        public long LastUnitId;

        [JsonAttribute("u")]
        public List<Unit> Units;
    }
}
