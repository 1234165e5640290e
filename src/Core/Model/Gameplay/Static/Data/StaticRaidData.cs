/*
 * Holds raid location types from JSON and finds one by its typed id.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Raids.Data;

namespace Assets.Core.Model.Gameplay.Static.Data
{
    public class StaticRaidData
    {
        [Json.Json("t")]
        public List<RaidLocationType> RaidLocationTypes;

        public StaticRaidData()
        {

        }

        public RaidLocationType GetLocationType(RaidLocationTypeId typeId)
        {
            // Returns null when nothing matches; on duplicate ids the first in list order wins.
            return RaidLocationTypes.FirstOrDefault(l => l.Id == typeId);
        }
    }
}
