/*
 * Condition data holding only a QuestCompletionByServerCode under key c.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Quests.Completions {
  public class QuestCompletionByServer {
    [JsonAttribute("c")] public QuestCompletionByServerCode Code;
  }
}
