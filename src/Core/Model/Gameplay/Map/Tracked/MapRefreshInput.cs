/*
 * Request body naming the tracked map blocks, serialized under key "b".
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Map.Tracked
{
    public class MapRefreshInput
    {
        [JsonAttribute("b")]
        public List<MapTrackingBlock> TrackedBlocks;
    }
}
