/*
 * Describes one catalog product read from short JSON keys: its ids, the gold and bonus gold it
 * grants, its price and its display flags. Price is excluded from JSON.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Payments
{
    public class IapProduct
    {
        [JsonAttribute("n")]
        public string ReferenceName;

        [JsonAttribute("i")]
        public string ProductId;

        /// <summary>
        /// 0 means no linked black market item. It is also compared with a trigger pack's
        /// PricePackId.
        /// </summary>
        [JsonAttribute("z")]
        public int EntityId;

        [JsonAttribute("g")]
        public long GoldMoney;

        [JsonAttribute("b")]
        public long GoldMoneyBonus;

        /// <summary>
        /// Price converted into blue light points.
        /// </summary>
        [JsonAttribute("a")]
        public double Amount;

        /// <summary>
        /// The price before a discount, 0 when there is none.
        /// </summary>
        [JsonAttribute("ao")]
        public double AmountOld;

        [JsonAttribute("h")]
        public bool IsHidden;

        [JsonAttribute("p")]
        public int PurchaseTier;

        [JsonAttribute("e")]
        public int Economy;

        [JsonAttribute("bo")]
        public bool IsBestOffer;

        [JsonAttribute("po")]
        public bool IsPopularOffer;

        [JsonSkip]
        public string Price;
    }
}
