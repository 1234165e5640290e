/*
 * Holds the mining and consumption boost lists recorded before a black market item. The
 * constructor creates only the list matching data the item carries, so a null list means the item
 * has no such data; created lists start empty.
 */
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Common {
    public class BoostUndoState {
        public List<ResourceMiningBoost> MiningBoostsBefore;    
        public List<ResourceConsumptionBonusBoost> ConsumptionBoostsBefore;
        
        public BoostUndoState(Shop.BlackMarket.Data.BlackMarketItem item) {
            if (item.ResourceConsumptionData != null) {
                ConsumptionBoostsBefore = new List<ResourceConsumptionBonusBoost>();
            }
            if (item.ResourcesBoostData != null) {
                MiningBoostsBefore = new List<ResourceMiningBoost>();
            }
        }
    }
}
