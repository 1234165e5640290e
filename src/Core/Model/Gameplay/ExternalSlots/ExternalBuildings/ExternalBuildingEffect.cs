/*
 * Holds one JSON-mapped effect of an external building: type, kind and target, plus an optional
 * duration in seconds and an optional power.
 */
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;

using Json;

namespace Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings
{
    public class ExternalBuildingEffect
    {
        [Json("e")]
        public EffectTypeId TypeId;

        [Json("k")]
        public EffectKindId KindId;
        
        [Json("d")]
        public double? DurationSeconds;

        [Json("p")]
        public double? Power;

        [Json("t")]
        public EffectTargetTypeId TargetType;
    }
}
