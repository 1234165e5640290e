/*
 * Condition data naming a drawing id and a part, keyed i and l.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Quests.Completions {
  public class QuestCompletionByDrawingOrTechnology {
    [JsonAttribute("i")] public int DrawingId;
    [JsonAttribute("l")] public int Part;
  }
}
