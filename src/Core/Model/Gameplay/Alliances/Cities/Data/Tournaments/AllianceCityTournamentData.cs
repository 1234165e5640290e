/*
 * Groups a city's tournament state: cooloff data, tournament flags, the flags' current locations,
 * and a map from tournament id to league.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Data.Tournaments
{
    public class AllianceCityTournamentData
    {
        [JsonAttribute("c")]
        public AllianceCityCooloffData CooloffData;
        [JsonAttribute("f")]
        public List<AllianceCityFlag> TournamentFlags;
        [JsonAttribute("l")]
        public List<AllianceCityFlagLocation> TournamentFlagsLocations;
        [JsonAttribute("g")]
        public Dictionary<int, int> TournamentIdToLeague;
    }
}
