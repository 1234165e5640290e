/*
 * Describes one trigger pack sent by the server: its ids, two prizes and a gold price.
 * TriggerManager caches these by TriggerPackId.
 */
using Assets.Core.Model.Gameplay.Common;
using Json;

namespace Assets.Core.Model.Gameplay.Triggers.Data
{
    public class TriggerPack
    {
        [JsonAttribute("r")]
        public int PricePackId;

        [JsonAttribute("p")]
        public int TriggerPackId;

        [JsonAttribute("t")]
        public UserPrize PrimaryUserPrize;

        [JsonAttribute("z")]
        public UserPrize SecondaryUserPrize;

        [JsonAttribute("g")]
        public long GoldMoneyPrice;
    }
}
