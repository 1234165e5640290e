/*
 * Bit flags for the source of an effect. All combines BlackMarketItem, Dragon and TemporarySector.
 */
using System;

namespace Assets.Core.Model.Gameplay.Effects
{
    [Flags]
    public enum EffectSource
    {
        BlackMarketItem = 1,
        Dragon = 2,
        TemporarySector = 4,
        ExternalBuildings = 8,

        All = BlackMarketItem | Dragon | TemporarySector,
    }
}
