/*
 * Stores a user's raid state: the location list, refresh and daily counters, the best won level
 * and story progress. Update copies the scalar fields from a newer copy. It merges the location
 * list through UpdatableUtils.UpdateAll, whose two callbacks both raise LocationsChanged, and
 * hands the story data to UpdatableUtils.Update. CalcHash combines the fields into one value.
 */
using System;
using Assets.Core.Model.Common.Collections;
using Json;

namespace Assets.Core.Model.Gameplay.Raids.Data
{
    public class UserRaidData : IUpdatable<UserRaidData>
    {
        [Json("i")]
        public long NextLocationId;

        [Json("l")]
        public CachedList<RaidLocation, long> Locations;

        [Json("d")]
        public DateTime LastRefreshTime;

        /// <summary>
        /// Counts locations added on the date of LastRefreshTime only; IsLocationsLimitExceeded
        /// treats it as 0 once the normalization date differs.
        /// </summary>
        [Json("a")]
        public int TodayAddedLocations;

        /// <summary>
        /// Compared with five times MaxNewLocationsPerRefresh while the user is under novice
        /// protection.
        /// </summary>
        [Json("f")]
        public int StartAddedLocations;

        /// <summary>
        /// GetCurrentStory compares MaxWonLevel + 1 with each step's StartLevel.
        /// </summary>
        [Json("m")]
        public int MaxWonLevel;

        [Json("t")]
        public long RBonus;

        [Json("w")]
        public RaidLocationTypeId LastWonLocationTypeId;

        [Json("r")]
        public bool SkipLocationReports;

        [Json("s")]
        public UserRaidStoryData StoryData;

        [Json("c")]
        public int TodayRefreshesCount;

        [Json("b")]
        public int TodayBonusRefreshesCount;

        public void Update(UserEditGuard user, UserRaidData other)
        {
            NextLocationId = other.NextLocationId;
            LastRefreshTime = other.LastRefreshTime;
            TodayAddedLocations = other.TodayAddedLocations;
            MaxWonLevel = other.MaxWonLevel;
            RBonus = other.RBonus;
            LastWonLocationTypeId = other.LastWonLocationTypeId;
            SkipLocationReports = other.SkipLocationReports;
            StartAddedLocations = other.StartAddedLocations;
            TodayRefreshesCount = other.TodayRefreshesCount;
            TodayBonusRefreshesCount = other.TodayBonusRefreshesCount;

            UpdatableUtils.UpdateAll(user, ref Locations, other.Locations,
                                  (u, l) => u.Raids.LocationsChanged.Enqueue(),
                                  (u, l) => u.Raids.LocationsChanged.Enqueue());

            UpdatableUtils.Update(user, ref StoryData, other.StoryData);
        }

        /// <summary>
        /// TodayRefreshesCount and TodayBonusRefreshesCount are not part of the hash, so changing
        /// them leaves it the same; a null Locations or StoryData adds 0.
        /// </summary>
        public int CalcHash()
        {
            unchecked
            {
                var result = MaxWonLevel;
                result = (result * 397) ^ TodayAddedLocations;
                result = (result * 397) ^ RBonus.GetHashCode();
                result = (result * 397) ^ LastRefreshTime.GetHashCode();
                result = (result * 397) ^ NextLocationId.GetHashCode();
                result = (result * 397) ^ SkipLocationReports.GetHashCode();
                result = (result * 397) ^ (int)LastWonLocationTypeId;
                result = (result * 397) ^ StartAddedLocations;
                result = (result * 397) ^ (Locations == null ? 0 : UpdatableUtils.CalcHash(Locations));
                result = (result * 397) ^ (StoryData == null ? 0 : StoryData.CalcHash());
                return result;
            }
        }
    }
}
