/*
 * Records what a VIP change did and is handed back to the matching undo call. It holds whether a
 * bonus state was activated, which items were added, and earlier dates that the unit refresh
 * receives.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;

namespace Assets.Core.Model.Gameplay.Vip
{
    public class VipUndoState
    {
        public VipUndoState()
        {
            AddedItems = new List<UserBmiData>();
        }

        public bool VipStateActivated { get; set; }

        public List<UserBmiData> AddedItems { get; private set; }

        public DateTime PrevLastDateVipActivatorUsed { get; set; }

        public DateTime? PrevNextAvailableRobberyDate { get; set; }
    }
}
