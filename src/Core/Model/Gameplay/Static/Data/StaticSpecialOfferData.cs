/*
 * JSON-mapped special offer settings: number of offers, a cap on bought offers, a buy period in
 * days, per-type object limits, the price to change offers, and a minimum user level.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common;

namespace Assets.Core.Model.Gameplay.Static.Data
{
    public class StaticSpecialOfferData
    {
        [Json.Json("n")]
        public int SpecialOffersNumber;

        [Json.Json("m")]
        public int MaxBoughtOffers;

        [Json.Json("d")]
        public int SpecialOfferBuyPeriodDays;

        [Json.Json("l")]
        public Dictionary<int, long> ObjectLimitByTypeId;

        [Json.Json("p")]
        public Resources OffersChangePrice;

        [Json.Json("u")]
        public int MinimumUserLevel;
    }
}
