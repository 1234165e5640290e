/*
 * Serializable pair of a tournament statistic type and its numeric value.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Quests.Data
{
    public class TournamentStatisticsItem
    {
        /// <summary>
        /// No parameterless constructor is declared, so any instance created in code must supply
        /// both the type and the value.
        /// </summary>
        public TournamentStatisticsItem(TournamentStatsType statsType, double value)
        {
            StatsType = statsType;
            Value = value;
        }

        [JsonAttribute("s")]
        public TournamentStatsType StatsType;

        [JsonAttribute("p")]
        public double Value;
    }
}
