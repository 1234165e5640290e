namespace Assets.Core.Model.Gameplay.Inventory.Commands
{
    /// <summary>
    /// Powders an inventory item; when the work is done the item is gone and its dust added.
    /// </summary>
    public class PowderInventoryItemCmd : BaseInventoryItemConstructionCmd
    {
        public PowderInventoryItemCmd(long itemId)
            : base("Inventory.PowderItem", itemId, true)
        {
        }
    }
}
