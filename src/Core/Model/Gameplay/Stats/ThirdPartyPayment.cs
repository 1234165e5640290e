/*
 * Serializable third-party payment record with the same data as Deposit minus its three ids, using
 * its own flag enum type. The constructor sets every field.
 */
using Json;
using System;

namespace Assets.Core.Model.Gameplay.Stats
{
    public class ThirdPartyPayment
    {
        [JsonAttribute("t")]
        public DepositType Type;

        [JsonAttribute("f")]
        public ThirdPartyPaymentFlag Flag;

        [JsonAttribute("d")]
        public DateTime Time;

        [JsonAttribute("v")]
        public double Amount;

        [JsonAttribute("g")]
        public long AddedGoldMoney;

        [JsonAttribute("b")]
        public long BonusGoldMoney;

        [JsonAttribute("l")]
        public int UserLevel;

        /// <summary>
        /// No parameterless constructor is declared, so code must build each instance from all
        /// seven values.
        /// </summary>
        public ThirdPartyPayment(DepositType type, ThirdPartyPaymentFlag flag, DateTime time,
            double amount, long addedGoldMoney, long bonusGoldMoney, int userLevel)
        {
            Type = type;
            Flag = flag;
            Time = time;
            Amount = amount;
            AddedGoldMoney = addedGoldMoney;
            BonusGoldMoney = bonusGoldMoney;
            UserLevel = userLevel;
        }
    }
}
