/*
 * Black market item condition: approved item ids and an action, keyed i and a.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Quests.Completions
{
  public class QuestCompletionByBlackMarketItem
  {
    [JsonAttribute("i")] public List<int> ItemsApproved;
    [JsonAttribute("a")] public BlackMarketItemAction Action;
  }
}
