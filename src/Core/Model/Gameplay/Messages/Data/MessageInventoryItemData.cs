using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Json;

namespace Assets.Core.Model.Gameplay.Messages.Data
{
    /// <summary>
    /// An inventory item a message (a battle report) says the user got: its type, rareness and,
    /// for a sealed chest, the tier it opens to, given as the technology type that unlocks it.
    /// </summary>
    public class MessageInventoryItemData
    {
        [Json("i")]
        public int TypeId;

        [Json("r")]
        public InventoryItemRareness Rareness;

        /// <summary>
        /// Null for an item that has no tier.
        /// </summary>
        [Json("t")]
        public int? Tier;

        [Json("c")]
        public int Count;
    }
}
