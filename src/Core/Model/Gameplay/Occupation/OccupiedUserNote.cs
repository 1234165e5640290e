/*
 * Serialized per-user note keyed by a long id, carrying the level and the optional last visit time
 * that the occupation formulas read.
 */
using System;
using Assets.Core.Model.Gameplay.Misc;
using Json;

namespace Assets.Core.Model.Gameplay.Occupation
{
    public class OccupiedUserNote : INote<long>
    {
        [JsonAttribute("i")]
        public long Id { get; set; }

        [JsonAttribute("l")]
        public int Level;

        [JsonAttribute("v")]
        public DateTime? LastVisitDate;
    }
}
