/*
 * Holds a location city's persisted state: current and highest level, owning alliance, teleport,
 * downgrade and upgrade times, upgrade resources, and nested technology and tournament data.
 * LevelUp and LevelDown change Level one step at a time. HighestLevel records the peak reached.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data.Tournaments;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Data
{
    public class LocationCityData
    {
        [JsonAttribute(@"l")] public int Level;
        [JsonAttribute(@"e")] public int HighestLevel;
        [JsonAttribute(@"a")] public long? AllianceId;
        [JsonAttribute(@"c")] public DateTime TimeCreated;

        [JsonAttribute(@"m")] public DateTime? LastTeleportationTime;
        [JsonAttribute(@"d")] public DateTime? LastDowngradeTime;

        [JsonAttribute(@"ue")] public Dictionary<int, AllianceResources> UpgradeResources;
        [JsonAttribute(@"us")] public DateTime? UpgradeStartTime;
        [JsonAttribute(@"uf")] public DateTime? UpgradeFinishTime;

        [JsonAttribute("td")] public CityTechnologyData TechnologyData;

        [JsonAttribute("fd")] public AllianceCityTournamentData TournamentData;

        /// <summary>
        /// Returns true only when the new level sets a record. From 2 with HighestLevel 3, moving
        /// to 3 returns false. From 3, moving to 4 returns true and raises HighestLevel to 4.
        /// </summary>
        public bool LevelUp()
        {
            Level++;
            if (Level > HighestLevel)
            {
                HighestLevel = Level;
                return true;
            }
            return false;
        }

        public void LevelDown()
        {
            // Level never drops below 0. HighestLevel is left as it is, so climbing back to an
            // earlier level makes LevelUp return false.
            if (this.Level > 0)
                this.Level--;
        }
    }
}
