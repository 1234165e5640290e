/*
 * First deposit condition: current deposit count, a show-on-login flag and a weight, keyed c, s
 * and w.
 */
using Json;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Views.Base.Common.Misc;

namespace Assets.Core.Model.Gameplay.Quests.Completions {
  public class QuestCompletionByFirstDeposit
  {
    [JsonAttribute("c")] public int CurrentDepositCount;
    [JsonAttribute("s")] public bool ShowOnLogin;
    [JsonAttribute("w")] public int Weight;
  }
}
