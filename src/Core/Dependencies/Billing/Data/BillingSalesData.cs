/*
 * Sale descriptions that the Json attribute mapper reads from short keys. ShowBankDto carries them
 * both as a list and as a single direct-deposit entry before Billing.ShowBank serializes the whole
 * object. Every id and count on SaleObject is a double, so a whole-number id arrives as, for
 * example, 12.0 and must be cast by whoever uses it. Unlike the promotion types, the two times are
 * DateTime, so how they parse depends on the Json library.
 */
using System;
using System.Collections.Generic;
using Json;

namespace Assets.Core.Dependencies.Billing.Data
{
    public class SaleObject
    {
        [Json.Json("i")]
        public double QuestId;
         
        [Json.Json("ii")]
        public double QuestPrototypeId;

        [Json.Json("id")]
        public double PackId;

        [Json.Json("refid")]
        public double RefPackId;
         
        /// <summary>
        /// crystallization bonus
        /// </summary>
        [Json.Json("b")]
        public List<SaleBonusObject> SaleBonus;

        [Json.Json("t")]
        public DateTime PromotionalOffersExpireDate;
         
        [Json.Json("s")]
        public DateTime ServerTime;

        [Json.Json("d")]
        public Dictionary<String, SalePrice> SalePrices;

        [Json.Json("p")]
        public double CrystalProfit;

        /// <summary>
        /// total count of shards in the package
        /// </summary>
        [Json.Json("cc")]
        public double BuyingCrystalCount;

        /// <summary>
        /// count of shards in auto-deposit image
        /// </summary>
        [Json.Json("bc")]
        public double FreeCrystalCount;

        [Json.Json("n")]
        public string SaleName;

        [Json.Json("ci")]
        public double Index;
    }

    public class SaleBonusObject
    {
        [Json.Json("c")]
        public double ItemsAmount;

        [Json.Json("i")]
        public string BonusImg;

        [Json.Json("n")]
        public double BonusPacksAmount;

        [Json.Json("t")]
        public string LocalizedName;
    }

    public class SalePrice
    {
        [Json.Json("amountNew")]
        public double AmountNew;

        [Json.Json("amountOld")]
        public double AmountOld;
    }
}
