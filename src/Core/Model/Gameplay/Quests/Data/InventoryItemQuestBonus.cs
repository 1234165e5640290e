/*
 * Inventory item quest bonus data: tier, rareness, group and a sealed flag, under keys t, r, g and
 * s.
 */
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Json;

namespace Assets.Core.Model.Gameplay.Quests.Data {
  public class InventoryItemQuestBonus {
    [JsonAttribute("t")] public InventoryItemTier Tier;
    [JsonAttribute("r")] public InventoryItemRareness Rareness;
    [JsonAttribute("g")] public InventoryItemGroup Group;
    [JsonAttribute("s")] public bool IsSealed;
  }
}
