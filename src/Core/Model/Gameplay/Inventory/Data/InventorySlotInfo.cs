using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Inventory.Data
{
    /// <summary>
    /// Static data of an inventory slot: its kind and the item groups (InventoryItemGroup values)
    /// it takes; an empty list takes any group.
    /// </summary>
    public class InventorySlotInfo
    {
        [Json("i")]
        public int Id;

        [Json("k")]
        public InventorySlotKind Kind;

        [Json("g")]
        public List<int> InventoryItemGroups;

        public bool IsActive()
        {
            return Kind == InventorySlotKind.Active;
        }
    }
}
