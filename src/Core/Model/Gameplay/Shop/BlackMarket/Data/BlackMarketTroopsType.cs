/*
 * Troop offer: troop type, a count range from MinCount to MaxCount, a price, and an optional date
 * until which the sale runs.
 */
using System;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Troops;

namespace Assets.Core.Model.Gameplay.Shop.BlackMarket.Data
{
    public class BlackMarketTroopsType
    {
        [Json.Json("t")]
        public TroopsTypeId TroopsTypeId;

        [Json.Json("m")]
        public long MinCount;

        [Json.Json("c")]
        public long MaxCount;

        [Json.Json("p")]
        public Resources Price;

        [Json.Json("s")]
        public DateTime? SaleToDateTime;
    }
}
