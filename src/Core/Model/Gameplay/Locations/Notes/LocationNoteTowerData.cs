using System;
using Json;

namespace Assets.Core.Model.Gameplay.Locations.Notes
{
    /// <summary>
    /// Tower fields stored under short JSON keys; renaming a key stops existing data from mapping.
    /// </summary>
    public class LocationNoteTowerData
    {
        [Json("l")]
        public int Level;

        [Json("c")]
        public DateTime? ConsumptionStartTime;

        [Json("uf")]
        public DateTime? UpgradeFinishTime;
    }
}
