/*
 * Stats condition: stats type, achievement id, required value, level and maximum level, keyed t,
 * g, v, l and m.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Quests.Completions {
  public class QuestCompletionByStats {
    [JsonAttribute("t")] public StatsTypeId StatsTypeId;
    [JsonAttribute("g")] public int GameCenterAchievementId;
    [JsonAttribute("v")] public double ValueRequired;
    [JsonAttribute("l")] public int Level;
    [JsonAttribute("m")] public int MaxLevel;
  }
}
