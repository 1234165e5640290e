/*
 * Serializable set of tournament statistic values for one quest, tied to it by prototype id and a
 * long quest id.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Quests.Data
{
    public class TournamentStatistics
    {
        [JsonAttribute("p")]
        public int PrototypeId;

        [JsonAttribute("q")]
        public long QuestId;

        [JsonAttribute("s")]
        public List<TournamentStatisticsItem> Statistics;
    }
}
