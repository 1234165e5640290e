/*
 * Client condition data, a code and a long parameter. TryComplete checks that some in-progress
 * client quest waits on the given code and parameter before it runs a TryCompleteQuestCmd.
 */
using Assets.Core.Model.Gameplay.Quests.Data;
using Json;

namespace Assets.Core.Model.Gameplay.Quests.Completions {
  public class QuestCompletionByClient {
    [JsonAttribute("c")] public QuestCompletionByClientCode Code;
    [JsonAttribute("p")] public long Param;

    public static void TryComplete(UserReadGuard user, QuestCompletionByClientCode code, int param = 0) {
      QuestState state = null;
      QuestCompletion completionToTry = null;
      // Stops at the first in-progress state that has a matching completion; states in any other
      // state are skipped.
      foreach (var questState in user.Quests.ClientStates) {
        if (questState.StateId != QuestStateId.InProgress) {
          continue;
        }
        foreach (var completion in questState.Completions) {
          if (completion.ByClient.Code != code || completion.ByClient.Param != param) {
            continue;
          }
          completionToTry = completion;
          break;
        }
        if (completionToTry == null) {
          continue;
        }
        state = questState;
        break;
      }
      if (state == null) {
        return;
      }
      // Nothing runs when no state matched. The matched code and param equal the arguments passed
      // in.
      new TryCompleteQuestCmd(completionToTry.ByClient.Code, completionToTry.ByClient.Param).Execute();
    }
  }
}
