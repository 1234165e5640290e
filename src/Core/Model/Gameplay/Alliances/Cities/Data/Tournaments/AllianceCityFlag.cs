/*
 * Describes a tournament flag: the alliance and city that own it, its league, its tournament id
 * and its point value.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Data.Tournaments
{
    public class AllianceCityFlag
    {
        [JsonAttribute("o")]
        public long OwnerAllianceId;
        [JsonAttribute("c")]
        public long OwnerCityId;
        [JsonAttribute("l")]
        public int League;
        [JsonAttribute("t")]
        public int TournamentId;
        [JsonAttribute("p")]
        public double Points;
    }
}
