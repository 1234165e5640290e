/*
 * Answers raid questions about the user's game data without changing it: locations by id or by map
 * rectangle, active counts, story progress, whether the daily location quota is used up, and which
 * story comes next. The queries read GameData.RaidData directly and return null, 0 or false when
 * it is null. The two events are the ones the raid data classes enqueue through user.Raids when
 * the location set or a single location changes.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Raids
{
    public abstract class RaidWrapperReadOnly
    {
        protected UserGameData GameData;
        protected UserWrapper User;

        protected RaidWrapperReadOnly(User user, UserWrapper userWrapper)
        {
            GameData = user.GameData.MustBeUpdatable();
            User = userWrapper;
        }

        public UserEvent LocationsChanged = new UserEvent("Raids.LocationsChanged");
        public UserEvent<RaidLocation> LocationChanged = new UserEvent<RaidLocation>("Raids.LocationChanged");

        public RaidLocation this[long raidLocationId]
        {
            // Linear search by Id; returns null when there is no raid data or no match.
            get { return Locations == null ? null : Locations.FirstOrDefault(l => l.Id == raidLocationId); }
        }

        public UserRaidStoryData StoryData
        {
            get { return GameData.RaidData == null ? null : GameData.RaidData.StoryData; }
        }

        public IEnumerable<RaidLocation> Locations { get { return GameData.RaidData == null ? null : GameData.RaidData.Locations; } }

        public int MaxWonLevel { get { return GameData.RaidData != null ? GameData.RaidData.MaxWonLevel : 0; } }

        public int TodayBonusRefreshesCount { get { return GameData.RaidData != null ? GameData.RaidData.TodayBonusRefreshesCount : 0; } }

        public bool IsLocationsLimitExceeded
        {
            get
            {
                var isUserUnderNoviceProtection = User.Experience.IsUserUnderNoviceProtection();
                if (GameData.RaidData == null)
                    return false;

                var maxLocationsPerDay = StaticData.Current.MaxNewLocationsPerRefresh;
                var maxLocationsOnStart = maxLocationsPerDay * 5;
                var startAddedLocations = GameData.RaidData.StartAddedLocations;
                // Novice protection lets in up to five refreshes' worth of locations. With
                // MaxNewLocationsPerRefresh 10, a protected user with StartAddedLocations 30 is
                // not limited.
                if (isUserUnderNoviceProtection && startAddedLocations < maxLocationsOnStart)
                    return false;

                var date = GameData.NormalizationTime;

                // The daily count applies only on its own date. With a quota of 10 and 10 added on
                // the normalization date, left is 0 and the limit holds; on any other date the
                // count resets to 0.
                var addedToday = GameData.RaidData.LastRefreshTime.Date != date.Date ? 0 : GameData.RaidData.TodayAddedLocations;
                var left = maxLocationsPerDay - addedToday;

                return left <= 0;
            }
        }

        public int GetActiveRaidLocationsCount()
        {
            if (GameData.RaidData == null || GameData.RaidData.Locations == null || GameData.RaidData.Locations.Count == 0)
                return 0;
            // Counts open locations that are not story locations.
            return GameData.RaidData.Locations.Count(l => !l.Closed && l.StoryInfo == null);
        }

        public IEnumerable<RaidLocation> FilterLocations(MapRectStruct rect)
        {
            // Returns null rather than an empty sequence when there are no locations; the result
            // is a lazy query that runs when enumerated.
            if (GameData.RaidData == null || GameData.RaidData.Locations == null || GameData.RaidData.Locations.Count == 0)
                return null;
            var locations = GameData.RaidData.Locations.Where(l => rect.Contains(new MapPosStruct(l.MapPos)));
            // With story raids turned off, story locations are hidden from the map.
            if (!AppModel.Settings.Features.StoryRaidsEnabled)
                locations = locations.Where(l => l.StoryInfo == null);
            return locations;
        }

        public int GetCompletedStep(int storyId)
        {
            if (StoryData == null)
                return 0;

            UserStoryInfo storyInfo;
            return StoryData.StoryInfoById.TryGetValue(storyId, out storyInfo) ? storyInfo.CompletedStep : 0;
        }

        /// <summary>
        /// Returns the first story in static-data order that is unlocked and unfinished, whose next
        /// step is within reach and has no location yet. For example, with MaxWonLevel 4, a first
        /// step at StartLevel 5 passes, while one at 6 skips the story.
        /// </summary>
        public RaidLocationStoryType GetCurrentStory()
        {
            if (GameData.RaidData == null)
                return null;

            var maxWonLevel = GameData.RaidData.MaxWonLevel;
            foreach (var storyType in StaticData.Current.RaidLocationStoryTypes)
            {
                var steps = storyType.Steps;
                if (steps.Count == 0 || maxWonLevel + 1 < steps[0].StartLevel)
                    continue;

                var lastCompletedStepIndex = GetCompletedStep(storyType.StoryId);
                // A story whose last step id is recorded as completed is finished.
                if (lastCompletedStepIndex == steps.Last().StepId)
                    continue;

                var nextStep = storyType.GetNextStep(lastCompletedStepIndex);
                if (nextStep != null && maxWonLevel + 1 < nextStep.StartLevel)
                    continue;

                // A location already placed for the next step means that step is under way, so the
                // story is not offered again.
                if (GameData.RaidData.Locations.Any(l => l.StoryInfo != null && l.StoryInfo.StoryId == storyType.StoryId && l.StoryInfo.StepId == nextStep.StepId))
                    continue;

                return storyType;
            }
            return null;
        }
    }

    /// <summary>
    /// Concrete subclass with no members of its own.
    /// </summary>
    public class RaidWrapper : RaidWrapperReadOnly
    {
        public RaidWrapper(User user, UserWrapper userWrapper) : base(user, userWrapper)
        {
        }
    }
}
