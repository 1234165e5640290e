/*
 * Keeps the external building types read from JSON and indexes them by numeric type id for lookup;
 * Cache must run before GetExternalBuildingType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using Json;

namespace Assets.Core.Model.Gameplay.ExternalSlots
{
    public class StaticExternalSlotsData
    {
        [JsonAttribute("b")]
        public List<ExternalBuildingType> BuildingTypes;

        [JsonSkip]
        private Dictionary<Int32, ExternalBuildingType> _buildingTypeById;

        public void Cache()
        {
            // ToDictionary throws if two types share a TypeId.
            _buildingTypeById = BuildingTypes.ToDictionary(type => (Int32)type.TypeId, type => type);
        }

        public ExternalBuildingType GetExternalBuildingType(ExternalBuildingTypeId typeId)
        {
            ExternalBuildingType type;
            // An unknown id leaves type at its default value, which is returned.
            _buildingTypeById.TryGetValue((Int32)typeId, out type);

            return type;
        }
    }
}
