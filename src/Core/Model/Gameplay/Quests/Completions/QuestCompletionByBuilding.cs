/*
 * Building condition data, plus TryComplete, which gives the user's quests a predicate that
 * decides whether a new building of a given type, slot and level meets each building condition.
 */
using System.Linq;
using Json;

namespace Assets.Core.Model.Gameplay.Quests.Completions {
  public class QuestCompletionByBuilding {
    [JsonAttribute("i")] public int SotId;
    [JsonAttribute("s")] public int? SlotId;
    [JsonAttribute("l")] public int Level;
    [JsonAttribute("r")] public int CountRequired;
    [JsonAttribute("b")] public int CountBuilt;

    public static void TryComplete(UserEditGuard user, int sotId, int slotId, int level) {
      user.Quests.TryCompleteQuestCompletions(completion => {
        var restrict = completion.ByBuilding;
        // Rejects when the condition is absent, the type differs, or the built level is below the
        // required one, so a level 5 building meets a level 3 requirement. A required slot that
        // differs also rejects.
        if (restrict == null ||
            restrict.SotId != sotId ||
            restrict.Level > level ||
            restrict.SlotId.HasValue && restrict.SlotId.Value != slotId) {
          return false;
        }
        // A negative CountBuilt counts matching buildings in the sector. Otherwise the stored
        // tally goes up by one, for example from 1 to 2 against CountRequired 3, which is not yet
        // complete.
        var countBuilt = restrict.CountBuilt < 0
                           ? GetBuildinsCount(user, restrict)
                           : restrict.CountBuilt = restrict.CountBuilt + 1;
        return countBuilt >= restrict.CountRequired;
      });
    }

    private static int GetBuildinsCount(UserReadGuard user, QuestCompletionByBuilding byBuilding) {
      // With a slot set, only buildings in that slot are counted.
      return byBuilding.SlotId.HasValue
               ? user.Sector.GetBuildings(byBuilding.SotId, byBuilding.SlotId.Value, byBuilding.Level).Count()
               : user.Sector.GetBuildings(byBuilding.SotId, byBuilding.Level).Count();
    }
  }
}
