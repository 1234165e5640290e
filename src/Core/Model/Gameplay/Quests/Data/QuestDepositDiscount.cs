/*
 * Serializable record of one deposit discount attached to a quest: deposit type, old and new
 * amounts, gold and bonus gold, item and product ids, a reference name and an optional flag.
 */
namespace Assets.Core.Model.Gameplay.Quests.Data
{
    using System;

    using Json;

    using Assets.Core.Model.Gameplay.Common;
    using Assets.Core.Model.Gameplay.Stats;

    public class QuestDepositDiscount
    {
        [JsonAttribute("t")]
        public DepositType Type;

        [JsonAttribute("o")]
        public double AmountOld;

        [JsonAttribute("n")]
        public double AmountNew;

        [JsonAttribute("g")]
        public long GoldMoney;

        [JsonAttribute("b")]
        public long GoldMoneyBonus;

        [JsonAttribute("u")]
        public string ItemId;

        [JsonAttribute("i")]
        public string ProductId;

        [JsonAttribute("r")]
        public string ReferenceName;

        /// <summary>
        /// Nullable, so an instance built without setting it holds null rather than a default flag
        /// value.
        /// </summary>
        [JsonAttribute("d")]
        public DepositFlag? DepositFlag;
    }
}
