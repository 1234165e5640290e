/*
 * Holds the serialized result of a city battle: the attacking alliance, the tournament id and the
 * flags that were snatched.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Data.Tournaments
{
    public class AllianceCityBattleFlagResult
    {
        [JsonAttribute("a")]
        public long AttackerAllianceId;
        [JsonAttribute("t")]
        public int TournamentId;
        [JsonAttribute("f")]
        public List<AllianceCityFlag> FlagsSnatched;                     
    }
}
