/*
 * JSON payload for a troop movement, holding the order id, main troops, optional support groups
 * tagged with owner ids, a rob-resources flag, resources and an optional slot id. The helper
 * members look up support groups by owner id.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Troops;
using Json;

namespace Assets.Core.Model.Gameplay.Units.Payloads
{
    public class TroopsPayload
    {
        /// <summary>
        /// MemberwiseClone copies only field values, so the copy shares the same Troops,
        /// SupportTroops list and Resources objects as the original.
        /// </summary>
        public TroopsPayload ShallowCopy()
        {
            return (TroopsPayload)MemberwiseClone();
        }

        [Json("o")]
        public TroopsOrderId Order;

        [Json("t")]
        public Troops.Troops Troops;
        
        [Json("s")]
        public List<SupportTroops> SupportTroops;

        [Json("x")]
        public bool RobResources;

        [Json("r")]
        public Resources Resources;

        [Json("si")]
        public int? SlotId;

        /// <summary>
        /// This is true even for an empty list, because it checks only for null.
        /// </summary>
        public bool HasSupport { get { return SupportTroops != null; } }

        public bool IsSupportedBy(long userId)
        {
            return HasSupport && SupportTroops.Any(tr => tr.OwnerUserId == userId);
        }

        /// <summary>
        /// Returns the first group owned by userId, or null when the list is null or has no match.
        /// </summary>
        public SupportTroops GetSupportTroops(long userId)
        {
            return SupportTroops != null
                       ? SupportTroops.FirstOrDefault(tr => tr.OwnerUserId == userId)
                       : null;
        }
    }
}
