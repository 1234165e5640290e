using System;
using Assets.Core.Model.Gameplay.Common;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Tactics.Normalization
{
    /// <summary>
    /// A change of the alliance bonus to resource production that takes effect at Time.
    /// </summary>
    public class HistoryDelta
    {
        [Json("t")]
        public DateTime Time;

        [Json("r")]
        public Resources ResourcesProductionBonusDelta;

        /// <summary>
        /// The bonus after this change, applied on top of the last one in effect (none at the
        /// start).
        /// </summary>
        public HistoryItem GetAppliedItem(HistoryItem lastItem)
        {
            var bonus = lastItem == null || lastItem.ResourcesProductionBonus == null
                ? new Resources()
                : lastItem.ResourcesProductionBonus.Clone();
            if (ResourcesProductionBonusDelta != null)
                bonus.Add(ResourcesProductionBonusDelta);
            return new HistoryItem { Time = Time, ResourcesProductionBonus = bonus };
        }
    }
}
