/*
 * JSON-mapped container for the screws amount, a NextBuildingId counter and the list of external
 * buildings.
 */
using System.Collections.Generic;

using Json;

namespace Assets.Core.Model.Gameplay.ExternalSlots
{
    public class ExternalBuildingsData
    {
        [Json("s")]
        public double Screws;

        [Json("i")]
        public int NextBuildingId;

        [Json("b")]
        public List<ExternalBuilding> Buildings;
    }
}
