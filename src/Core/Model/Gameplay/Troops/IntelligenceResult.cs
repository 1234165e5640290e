/*
 * Serialized result of an intelligence report: troop counts, resources and tower fortification
 * levels.
 */
using Json;
using Assets.Core.Model.Gameplay.Common;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Troops
{
    public class IntelligenceResult
    {
        [JsonAttribute("i")]
        public Troops Troops;
        [JsonAttribute("c")]
        public Resources Resources;
        /// <summary>
        /// Keyed by fortification type id, with the level as the value.
        /// </summary>
        [JsonAttribute("f")]
        public Dictionary<int, int> TowerFortificationsLevelByTypeId;
    }
}
