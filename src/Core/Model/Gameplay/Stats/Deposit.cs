/*
 * Serializable record of one deposit: its id, type, flag, time, paid amount, gold credited plus
 * bonus gold, the user's level, and Facebook payment and order ids.
 */
using Json;
using System;

namespace Assets.Core.Model.Gameplay.Stats 
{
    public class Deposit
    {
        [JsonAttribute("i")]
        public int DepositId;

        [JsonAttribute("t")]
        public DepositType Type;

        [JsonAttribute("f")]
        public DepositFlag Flag;

        [JsonAttribute("d")]
        public DateTime Time;

        /// <summary>
        /// The paid amount is a double, while the gold values are whole longs.
        /// </summary>
        [JsonAttribute("v")]
        public double Amount;

        [JsonAttribute("g")]
        public long AddedGoldMoney;

        [JsonAttribute("b")]
        public long BonusGoldMoney;

        [JsonAttribute("l")]
        public int UserLevel;

        [JsonAttribute("p")]
        public string FbPaymentId;

        [JsonAttribute("o")]
        public string OrderId;
    }
}
