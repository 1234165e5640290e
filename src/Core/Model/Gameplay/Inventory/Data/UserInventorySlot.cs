using Json;

namespace Assets.Core.Model.Gameplay.Inventory.Data
{
    /// <summary>
    /// One of the player's inventory slots; a locked slot must be bought before it holds items.
    /// </summary>
    public class UserInventorySlot
    {
        [Json("i")]
        public int Id;

        [Json("l")]
        public bool Locked;
    }
}
