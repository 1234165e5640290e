/*
 * Holds a city's serialized attack cooldown state: a general next-attack time, per-alliance attack
 * times keyed by alliance id, and a list of alliance ids for cooloff exceptions.
 */
using System;
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Data.Tournaments
{
    public class AllianceCityCooloffData
    {
        [JsonAttribute("l")]
        public DateTime? NextAttackAvaliableTime;
        [JsonAttribute("a")]
        public Dictionary<long, DateTime> AllianeIdToAttackAvaliableTime;
        [JsonAttribute("e")]
        public List<long> AllianceIdToCooloffExceptions;
    }
}
