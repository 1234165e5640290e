using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common;
using Json;

namespace Assets.Core.Model.Gameplay.Inventory.Data
{
    /// <summary>
    /// Static data of an inventory slot: its kind, the item groups (InventoryItemGroup values) it
    /// takes (an empty list takes any group) and the price of unlocking it while it is locked.
    /// </summary>
    public class InventorySlotInfo
    {
        [Json("i")]
        public int Id;

        [Json("k")]
        public InventorySlotKind Kind;

        [Json("g")]
        public List<int> InventoryItemGroups;

        [Json("p")]
        public Resources Price;

        public bool IsActive()
        {
            return Kind == InventorySlotKind.Active;
        }
    }
}
