/*
 * Ability condition data: an ability id and a level, keyed i and l.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Quests.Completions {
  public class QuestCompletionByAbility {
    [JsonAttribute("i")] public int AbilityId;
    [JsonAttribute("l")] public int Level;
  }
}
