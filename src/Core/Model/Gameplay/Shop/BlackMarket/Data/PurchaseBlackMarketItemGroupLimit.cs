/*
 * Purchase limit shared by a group of black market item ids and effect type ids. It has a total
 * cap, an optional From to To window and a level value.
 */
using System;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public class PurchaseBlackMarketItemGroupLimit
    {
        [Json.Json("l")]
        public int TotalLimit;

        [Json.Json("i")]
        public List<int> BlackMarketItemIds;

        [Json.Json("e")]
        public List<int> EffectTypeIds;

        [Json.Json("f")]
        public DateTime? From;

        [Json.Json("t")]
        public DateTime? To;

        [Json.Json("u")]
        public int Level;
    }
}
