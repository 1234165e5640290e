/*
 * Raid location condition: optional story, step, location level and kind, the highest won location
 * level demanded, an optional initial location count, the locations left, and an AnyLevel constant
 * of -1.
 */
using Assets.Core.Model.Gameplay.Raids.Data;
using Json;

namespace Assets.Core.Model.Gameplay.Quests.Completions {
  public class QuestCompletionRaidLocation {
    public const int AnyLevel = -1;

    [JsonAttribute("y")] public int? StoryId;
    [JsonAttribute("p")] public int? StepId;
    [JsonAttribute("l")] public int MaxDemandedWonLocationLevel;
    [JsonAttribute("n")] public int? LocationLevel;
    [JsonAttribute("o")] public RaidLocationKindId? LocationKindId;
    [JsonAttribute("c")] public int? InitialLocationsCount;
    [JsonAttribute("s")] public int LocationsLeft;
  }
}
