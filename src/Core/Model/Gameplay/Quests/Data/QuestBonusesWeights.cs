/*
 * Serializable holder of three weight tables keyed by int id, for other bonuses, troops and
 * black-market items, each under a one-letter JSON key.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Quests.Data
{
    public class QuestBonusesWeights
    {
        [JsonAttribute("o")]
        public Dictionary<int, long> Other;

        [JsonAttribute("t")]
        public Dictionary<int, long> Troops;

        [JsonAttribute("i")]
        public Dictionary<int, long> BlackMarketItems;

        /// <summary>
        /// Starts every table empty, so code that builds an instance can add or look up keys
        /// without null checks first.
        /// </summary>
        public QuestBonusesWeights()
        {
            Other = new Dictionary<int, long>();
            Troops = new Dictionary<int, long>();
            BlackMarketItems = new Dictionary<int, long>();
        }
    }
}
