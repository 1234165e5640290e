/*
 * Holds a city's serialized technology state: its technologies, the effective-level history with
 * its last id, and scheduled shrink data. The constructor starts Technologies as an empty list, so
 * newly created data can be appended to without a null check.
 */
using System;
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Data
{
    public class CityTechnologyData
    {
        [JsonAttribute(@"t")] public List<AllianceCityTechnology> Technologies;
        [JsonAttribute(@"i")] public int LastHistoryItemId;

        [JsonAttribute(@"h")]
        public List<EffectiveTechnologyLevelHistoryItem> EffectiveTechnologyLevelsHistory;

        [JsonAttribute(@"d")] public DateTime? ScheduledShrinkDate;
        [JsonAttribute(@"c")] public int ScheduledShrinkCounter;

        public CityTechnologyData()
        {
            Technologies = new List<AllianceCityTechnology>();
        }
    }
}
