/*
 * JSON-mapped achievement data holding prize values, type definitions and lookup by type id.
 */
using System.Linq;
using Json;
using Assets.Core.Model.Gameplay.Achievements;

namespace Assets.Core.Model.Gameplay.Static.Data {
    public class StaticAchievementData {
        [JsonAttribute("ap")]
        public int[] AchievementPrizes;
        [JsonAttribute("at")]
        public AchievementType[] AchievementTypes;

        /// <summary>
        /// Returns null when no type matches and throws when more than one shares the id.
        /// </summary>
        public AchievementType GetAchievementType(AchievementTypeId typeId) {
            return AchievementTypes.SingleOrDefault(at => at.TypeId == typeId);
        }
    }
}
