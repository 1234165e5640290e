using System;
using Assets.Core.Model.Gameplay.Troops;
using Json;

namespace Assets.Core.Model.Gameplay.Quests.Completions {
  public class QuestCompletionByTroops {
    [JsonAttribute("i")] public TroopsTypeId TroopsTypeId;
    [JsonAttribute("r")] public long CountRequired;
    [JsonAttribute("b")] public long CountBuilt;
    [JsonAttribute("s")] public bool StrictTypeMatch;
    [JsonAttribute("d")] public DateTime? Deadline;

    public static void TryComplete(UserEditGuard user, TroopsTypeId type, long countBuilt) {
      user.Quests.TryCompleteQuestCompletions(
        completion => {
          var restrict = completion.ByTroops;
          // Without StrictTypeMatch both ids map to their gold form, so the regular and gold
          // variants of one type match each other.
          if (restrict == null ||
            GetUnifiedId(restrict.TroopsTypeId, restrict.StrictTypeMatch) != GetUnifiedId(type, restrict.StrictTypeMatch)
            ) {
            return false;
          }
          // A negative CountBuilt uses the current troop count instead of a tally. The count is
          // held in a local, so countBuilt stays the same for later completions in this
          // call.
          long count;
          if (restrict.CountBuilt < 0) {
            var troops = user.Troops.Get();
            count = restrict.StrictTypeMatch
              ? troops.Get(type)
              : (troops.Get(type.ToRegular()) + troops.Get(type.ToGold()));
          } else {
            // Otherwise the stored tally grows by the built amount.
            restrict.CountBuilt += countBuilt;
            count = restrict.CountBuilt;
          }
          return count >= restrict.CountRequired;
        });
    }

    private static TroopsTypeId GetUnifiedId(TroopsTypeId type, bool strict) {
      return strict ? type : type.ToGold();
    }
  }
}
