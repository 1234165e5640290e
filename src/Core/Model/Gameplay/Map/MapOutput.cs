using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Units.Notes;
using Assets.Core.Model.Gameplay.Users.Notes;
using Json;

namespace Assets.Core.Model.Gameplay.Map
{
    /// <summary>
    /// The notes of one map area, with the map's bounds and its missing part; a kind of note the
    /// answer does not carry is null. Keys follow MapRefreshOutput and MapSizeOutput.
    /// </summary>
    public class MapOutput
    {
        [Json("n")]
        public List<UserNote> UserNotes;

        [Json("l")]
        public List<LocationNote> LocationNotes;

        [Json("a")]
        public List<AllianceNote> AllianceNotes;

        [Json("u")]
        public List<UnitNote> UnitNotes;

        [Json("m")]
        public MapRect MapSize;

        /// <summary>
        /// The part of the map not open yet; null when nothing is missing.
        /// </summary>
        [Json("s")]
        public MapRect MissingRect;
    }
}
