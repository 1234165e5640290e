/*
 * Serialized settings for one mine type: its resource, total resources, DensityPerDau value and
 * optional attacker level bounds.
 */
using Assets.Core.Model.Gameplay.Common;

namespace Assets.Core.Model.Gameplay.Locations.DynamicMines
{
    public class MineTypeInfo
    {
        [Json.Json("r")]
        public ResourceTypeId ResourceTypeId;
        [Json.Json("c")]
        public int ResourcesTotal;
        [Json.Json("d")]
        public int DensityPerDau;
        [Json.Json("n")]
        public int? AttackersMinimalLevel;
        [Json.Json("x")]
        public int? AttackersMaximalLevel;
    }
}
