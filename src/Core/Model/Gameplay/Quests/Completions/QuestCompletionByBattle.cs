/*
 * Battle condition data: an attack flag, an optional troops order, a successful-only flag, and an
 * optional minimum user level. It also holds paired values: robbery count with an optional initial
 * count, gathered resources with optional target resources, and remaining power points with
 * optional target power points.
 */
using Assets.Core.Model.Gameplay.Troops;
using Json;

namespace Assets.Core.Model.Gameplay.Quests.Completions {
  public class QuestCompletionByBattle {
    [JsonAttribute("a")] public bool Attack;
    [JsonAttribute("o")] public TroopsOrderId? OrderId;
    [JsonAttribute("s")] public bool SuccessfulOnly;
    [JsonAttribute("n")] public int? MinDemandedUserLevel;
    [JsonAttribute("c")] public int RobberyCount;
    [JsonAttribute("i")] public int? InitialRobberyCount;
    [JsonAttribute("p")] public double GotResources;
    [JsonAttribute("r")] public double? TargetResources;
    [JsonAttribute("l")] public long LeftPowerPoints;
    [JsonAttribute("t")] public long? TargetPowerPoints;
  }
}
