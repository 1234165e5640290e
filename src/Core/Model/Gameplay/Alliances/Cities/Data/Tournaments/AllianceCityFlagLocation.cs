/*
 * Records where a tournament's flag currently sits, given as alliance and city ids.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Data.Tournaments
{
    public class AllianceCityFlagLocation
    {   
        [JsonAttribute("t")]
        public long TournamentId;
        [JsonAttribute("a")]
        public long CurrentLocationAllianceId;
        [JsonAttribute("c")]
        public long CurrentLocationCityId;
    }
}
