/*
 * Effect payload of a black market item: effect type, duration in seconds, optional power and the
 * target type, each read from a short JSON key.
 */
using Assets.Core.Model.Gameplay.Effects;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public class BlackMarketEffectData
    {
        [Json.Json("e")]
        public EffectTypeId TypeId;

        [Json.Json("d")]
        public double TimeSeconds;

        [Json.Json("p")]
        public double? Power;

        [Json.Json("t")]
        public EffectTargetTypeId TargetType;
    }
}
