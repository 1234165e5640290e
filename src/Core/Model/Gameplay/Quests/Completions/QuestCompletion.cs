/*
 * Holds one quest condition, with a state id and one field per kind of condition, each under its
 * own short JSON key. The TryComplete helpers for buildings and technologies each read only their
 * own field and treat a completion whose field is null as not met.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Quests.Completions {
  public class QuestCompletion {
    [JsonAttribute("s")] public QuestCompletionStateId StateId;
    [JsonAttribute("c")] public QuestCompletionByClient ByClient;
    [JsonAttribute("b")] public QuestCompletionByBuilding ByBuilding;
    [JsonAttribute("t")] public QuestCompletionByTechnology ByTechnology;
    [JsonAttribute("d")] public QuestCompletionByDrawingOrTechnology ByDrawingOrTechnology;
    [JsonAttribute("p")] public QuestCompletionByTroops ByTroops;
    [JsonAttribute("m")] public QuestCompletionByAbility ByAbility;
    [JsonAttribute("e")] public QuestCompletionByServer ByServer;
    [JsonAttribute("f")] public QuestCompletionByBattle ByBattle;
    [JsonAttribute("o")] public QuestCompletionRaidLocation RaidLocation;
    [JsonAttribute("x")] public QuestCompletionByStats ByStats;
    [JsonAttribute("u")] public QuestCompletionTournament Tournament;
    [JsonAttribute("l")] public QuestCompletionDaily Daily;
    [JsonAttribute("h")] public QuestCompletionByBlackMarketItem ByBlackMarketItem;
    [JsonAttribute("i")] public QuestCompletionByFirstDeposit ByFirstDeposit;
    [JsonAttribute("n")] public QuestCompletionDynamicMine DynamicMine;
    /// <summary>
    /// The only two-letter key in this class, eb, holds the external building condition.
    /// </summary>
    [JsonAttribute("eb")] public QuestCompletionByExternalBuilding ByExternalBuilding;
  }
}
