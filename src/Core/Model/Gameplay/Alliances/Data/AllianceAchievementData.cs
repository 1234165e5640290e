/*
 * Achievement state of an alliance: whether achievement levels are enabled, the achievement list,
 * the time member data was last collected, and five tallies keyed by long.
 */
using System;
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Data
{
    public class AllianceAchievementData
    {
        [Json("l")]
        public bool AchievementLevelsEnabled;
        [Json("a")]
        public List<AllianceAchievement> Achievements;
        [Json("lc")]
        public DateTime LastTimeMembersDataCollected;
        /// <summary>
        /// Troops trained and resources robbed hold double values; the other three tallies hold
        /// long counts.
        /// </summary>
        [Json("tu")]
        public Dictionary<long, double> TroopsTrainedByUser;
        [Json("lu")]
        public Dictionary<long, long> RaidLocationsCompletedByUser;
        [Json("ru")]
        public Dictionary<long, double> ResourcesRobbedByUser;
        [Json("du")]
        public Dictionary<long, long> DailyQuestsCompletedByUser;
        [Json("ku")]
        public Dictionary<long, long> OpponentLossesPowerPointsByUser;
    }
}
