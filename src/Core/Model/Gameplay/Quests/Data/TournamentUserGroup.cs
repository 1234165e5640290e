/*
 * Serializable league settings for a tournament user group: a bonus scale, an optional league
 * count, and minimum and maximum league sizes.
 */
using Json;

namespace Assets.Core.Model.Gameplay.Quests.Data
{
    public class TournamentUserGroup
    {
        [JsonAttribute("b")]
        public BonusScale Bonuses;
        
        [JsonAttribute("c")]
        public int? LeaguesCount;

        [JsonAttribute("n")]
        public int MinLeagueSize;
        
        [JsonAttribute("x")]
        public int MaxLeagueSize;

        /// <summary>
        /// Copies the value fields directly and clones Bonuses through its own Clone, so the copy
        /// does not share that scale object; a null Bonuses throws NullReferenceException here.
        /// </summary>
        public TournamentUserGroup Clone()
        {
            var result = new TournamentUserGroup();
            result.Bonuses = Bonuses.Clone();
            result.LeaguesCount = LeaguesCount;
            result.MinLeagueSize = MinLeagueSize;
            result.MaxLeagueSize = MaxLeagueSize;
            return result;
        }
    }
}
