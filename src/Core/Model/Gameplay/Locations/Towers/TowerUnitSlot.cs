/*
 * One tower unit slot: its static id, whether it is bought, and the user occupying it, if any.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Locations.Towers
{
    public class TowerUnitSlot
    {
        [JsonAttribute("i")]
        public int SlotId;

        [JsonAttribute("b")]
        public bool Bought;

        [JsonAttribute("uid")]
        public long? UserId;

        public TowerUnitSlot(int slotId, bool bought)
        {
            SlotId = slotId;
            Bought = bought;
        }

        /// <summary>
        /// True only when the slot is bought and no user holds it.
        /// </summary>
        public bool IsFree()
        {
            return Bought && UserId == null;
        }
    }
}
