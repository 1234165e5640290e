/*
 * Response to a block refresh: the returned blocks plus user, location and unit notes, each list
 * under a one-letter JSON key.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Units.Notes;
using Assets.Core.Model.Gameplay.Users.Notes;
using Json;

namespace Assets.Core.Model.Gameplay.Map.Tracked
{
    public class MapRefreshOutput
    {
        [JsonAttribute("b")]
        public List<MapTrackingBlock> Blocks;
        [JsonAttribute("n")]
        public List<UserNote> UserNotes;
        [JsonAttribute("l")]
        public List<LocationNote> LocationNotes;
        [JsonAttribute("u")]
        public List<UnitNote> UnitNotes;
    }
}
