/*
 * Records a list of slot ids with a friends flag, and compares two instances by their slot ids
 * alone; IsForFriends plays no part in Equals.
 */
using System.Collections.Generic;
using System.Linq;
using Json;

namespace Assets.Core.Model.Gameplay.SectorScene
{
    public class SectorSlotExtension
    {
        [Json ("s")]
        public List<int> SlotIds;

        [Json ("f")]
        public bool IsForFriends;

        public SectorSlotExtension(List<int> slotIds)
        {
            SlotIds = slotIds;
        }

        public SectorSlotExtension(List<int> slotIds, bool isForFriends)
        {
            SlotIds = slotIds;
            IsForFriends = isForFriends;
        }
        
        public bool Equals(SectorSlotExtension other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            
            return SlotsAreSame(other.SlotIds);
        }

        private bool SlotsAreSame(IList<int> slotIds)
        {
            // The comparison ignores order: the counts must match and every incoming id must be
            // present here. Repeated ids are not counted, so [1, 1, 2] and [1, 2, 2] compare
            // equal.
            return slotIds.Count == SlotIds.Count && slotIds.All(id => SlotIds.Contains(id));
        }
    }
}
