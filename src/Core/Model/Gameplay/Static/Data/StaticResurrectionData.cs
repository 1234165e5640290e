/*
 * JSON-mapped settings for troop resurrection and its price. They include a days limit,
 * percentages of losses and of the black market price, and discount bounds. There are also ratio
 * pairs for a price calculation, gold amounts for the minimum, average and maximum discount, a
 * fixed discount, and a hospital queue length in hours.
 */
namespace Assets.Core.Model.Gameplay.Static.Data
{
    public class StaticResurrectionData
    {
        /// <summary>
        /// A double, so the limit can be a fractional number of days.
        /// </summary>
        [Json.Json("d")]
        public double TroopsResurrectionDaysLimit;
        [Json.Json("l")]
        public int LossesResurrectionPercents;
        [Json.Json("p")]
        public int BlackMarketPriceResurrectionPercents;
        [Json.Json("i")]
        public int PriceCalcDiscountMin;
        [Json.Json("a")]
        public int PriceCalcDiscountMax;
        [Json.Json("q")]
        public int PriceCalcRatioA1;
        [Json.Json("r")]
        public int PriceCalcRatioA2;
        [Json.Json("m")]
        public int PriceCalcRatioC1;
        [Json.Json("n")]
        public int PriceCalcRatioC2;
        [Json.Json("o")]
        public int PriceCalcRatioB1;
        [Json.Json("t")]
        public int PriceCalcRatioB2;
        [Json.Json("x")]
        public int GoldMoneyForMinDiscount;
        [Json.Json("y")]
        public int GoldMoneyForAverageDiscount;
        [Json.Json("z")]
        public int GoldMoneyForMaxDiscount;
        [Json.Json("s")]
        public int StaticDiscount;
        [Json.Json("h")]
        public double HospitalHealingQueueHours;
    }
}
