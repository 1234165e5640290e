/*
 * Holds a city id, a downgrade flag and a new level, mapped to single-letter JSON keys.
 */
using Assets.Core.Model.Gameplay.Normalization;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities
{
    public class AllianceCityBattleInfo
    {
        [JsonAttribute("i")]
        public long CityId;

        [JsonAttribute("d")]
        public bool Downgraded;

        [JsonAttribute("l")]
        public int NewLevel;
    }
}
