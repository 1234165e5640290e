using Json;

namespace Assets.Core.Dependencies.Billing.Data
{
    /// <summary>
    /// The transaction hands this same instance back as the first argument of its success and error
    /// callbacks. It is never sent to the page.
    /// </summary>
    public class CustomCallbackData
    {
        /// <summary>
        /// tell, that it was a special sale
        /// </summary>
        [Json.Json("sale")]
        public bool IsSale;

        /// <summary>
        /// count of added crystalls
        /// </summary>
        [Json.Json("voice")]
        public float Voice;

        /// <summary>
        /// if sale with gold money - count of added gold money
        /// </summary>
        [Json.Json("gold")]
        public float GoldMoney;

        /// <summary>
        /// if sale with gold money - count of added gold money bonus
        /// </summary>
        [Json.Json("bonus")]
        public int GoldMoneyBonus;

        [Json.Json("showCongratulation")]
        public bool ShowCongratulation;
    }
}
