/*
 * JSON-mapped alliance tactic counts, namely buffs, debuffs and an optional debuff cap, with a
 * field-by-field Clone.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Static.Data {
    public class AllianceTacticsBonuses {
        [JsonAttribute("b")]
        public int BuffsCount;
        [JsonAttribute("d")]
        public int DebuffsCount;
        [JsonAttribute("p")]
        public int? MaxDebuffsNumber;

        /// <summary>
        /// Copies all three fields; the nullable cap keeps its null state.
        /// </summary>
        public AllianceTacticsBonuses Clone() {
            var result = new AllianceTacticsBonuses();
            result.BuffsCount = BuffsCount;
            result.DebuffsCount = DebuffsCount;
            result.MaxDebuffsNumber = MaxDebuffsNumber;

            return result;
        }
    }
}
