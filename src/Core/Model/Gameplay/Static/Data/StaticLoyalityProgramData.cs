/*
 * JSON-mapped loyalty program settings: the list of per-day entries and the highest program day
 * number.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.LoyalityProgram.Data;

namespace Assets.Core.Model.Gameplay.Static.Data
{
    public class StaticLoyalityProgramData
    {
        [Json.Json("p")]
        public List<LoyalityProgramDay> LoyalityProgramDays;

        [Json.Json("d")]
        public int MaxLoyalityProgramDay;
    }
}
