/*
 * Technology condition with a type id and an exact level. TryComplete marks a completion met only
 * when both match exactly and the user has that technology active at that level.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Quests.Completions {
  public class QuestCompletionByTechnology {
    [JsonAttribute("i")] public int SotId;
    [JsonAttribute("l")] public int Level;

    public static void TryComplete(UserEditGuard user, int typeId, int level) {
      user.Quests.TryCompleteQuestCompletions(
        completion => {
          var byTechnology = completion.ByTechnology;
          if (byTechnology == null ||
              byTechnology.SotId != typeId ||
              byTechnology.Level != level) {
            return false;
          }
          return user.Technologies.HasActiveTechnology(typeId, level);
        });
    }
  }
}
