/*
 * Dynamic mine condition data: an action type, an optional resource type and a level. It also
 * holds optional minutes to defend, with defence start times keyed by location id, and optional
 * resources to collect beside those already collected.
 */
using System;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Json;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Quests.Completions {
  public class QuestCompletionDynamicMine {
    [JsonAttribute("a")] public DynamicMineQuestActionType ActionType;
    [JsonAttribute("r")] public ResourceTypeId? ResourceTypeId;
    [JsonAttribute("l")] public int Level;
    [JsonAttribute("m")] public double? MinutesToDefend;
    [JsonAttribute("s")] public Dictionary<long, DateTime> DefendingStartTimeByLocationId;
    [JsonAttribute("c")] public double? ResourcesToCollect;
    [JsonAttribute("f")] public double? ResourcesCollected;
  }
}
