/*
 * Unit state holding one flag, TradingUnit, serialized under JSON key t.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Units.States
{
    public class UnitStateCanceling
    {
        [Json("t")]
        public bool TradingUnit;
    }
}
