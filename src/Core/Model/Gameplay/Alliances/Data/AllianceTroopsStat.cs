/*
 * Troop statistics. TroopsStats pairs a long count with a double power, and
 * AllianceUserTroopsStats holds four such maps keyed by an int group, for attack, defence,
 * intelligence and attacking intelligence.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public class TroopsStats
    {
        [Json("c")]
        public long Count;
        [Json("p")]
        public double Power;
    }

    public class AllianceUserTroopsStats
    {
        [Json("a")]
        public Dictionary<int, TroopsStats> AttackPowerByGroup;
        [Json("d")]
        public Dictionary<int, TroopsStats> DefensivePowerByGroup;
        [Json("i")]
        public Dictionary<int, TroopsStats> IntelligencePowerByGroup;
        [Json("s")]
        public Dictionary<int, TroopsStats> AttackingIntelligencePowerByGroup;
    }
}
