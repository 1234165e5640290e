using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Json;

namespace Assets.Core.Model.Gameplay.Inventory.Data
{
    /// <summary>
    /// What the player may know of a sealed item before unsealing it: its rareness and the troop
    /// groups it affects (TroopsGroupId values).
    /// </summary>
    public class SealedInventoryItemData
    {
        [Json("r")]
        public InventoryItemRareness Rareness;

        [Json("g")]
        public List<int> AffectedTroopsGroups;

        public SealedInventoryItemData()
        {
        }

        public SealedInventoryItemData(InventoryItemRareness rareness, List<int> affectedTroopsGroups)
        {
            Rareness = rareness;
            AffectedTroopsGroups = affectedTroopsGroups;
        }
    }
}
