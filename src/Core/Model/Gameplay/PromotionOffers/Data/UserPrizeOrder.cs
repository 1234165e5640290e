/*
 * Serialized prize order numbers for a user, with an optional number for each single reward kind.
 * Troops and black market items are kept as dictionaries from int key to int value.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.PromotionOffers.Data
{
    public class UserPrizeOrder
    {
        [JsonAttribute("rgo")]
        public int? ResourcesGoldOrder;

        [JsonAttribute("rbco")]
        public int? ResourcesBlackCrystalsOrder;

        [JsonAttribute("to")]
        public Dictionary<int, int> TroopsOrder;

        [JsonAttribute("bio")]
        public Dictionary<int, int> BlackMarketItemsOrder;

        [JsonAttribute("spo")]
        public int? SkillPointsOrder;

        [JsonAttribute("vpo")]
        public int? VipPointsOrder;

        [JsonAttribute("cwo")]
        public int? ConstructionWorkersOrder;
    }
}
