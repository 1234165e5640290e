/*
 * Caches the quest states of the current global events and keeps the user's tournament points up
 * to date between server updates. On a refresh, call ClearCache first, then Cache for each quest,
 * then SortTournamentQuests. Cache only fills empty single-event slots and always appends
 * tournaments, so skipping the clear keeps stale states and duplicates tournaments. The gameplay
 * hooks turn finished work into raw points and pass them to AddTournamentPoints.
 * ApplyTournamentStatistics adds server-sent deltas to the same per-tournament totals.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Dragon.Data;
using Assets.Core.Model.Gameplay.Quests.Data;

namespace Assets.Core.Model.Gameplay.Quests
{
    /// <summary>
    /// Holder for global events.
    /// </summary>
    public class GlobalEventsWrapper : GlobalEventsWrapperReadOnly
    {
        public GlobalEventsWrapper(UserWrapper user) : base(user)
        {}

        /// <summary>
        /// Stores the given list reference as it is; later changes to that list show through.
        /// </summary>
        public void Update(List<GlobalEvent> upcomingGlobalEventQuests)
        {
            this.UpcomingGlobalEventQuests = upcomingGlobalEventQuests;
        }

        /// <summary>
        /// Resets the slots so the next run of Cache can fill them again from scratch.
        /// </summary>
        public void ClearCache()
        {
            GlobalMission = null;
            PvP = null;
            Treasure = null;
            GiftDiscount = null;
            Tournaments.Clear();
        }

        /// <summary>
        /// For each single-event category, the first matching state is kept and later ones are
        /// ignored. Every tournament state is appended, so the same state cached twice is added
        /// twice.
        /// </summary>
        public void Cache(Quest quest, QuestState state)
        {
            if (GlobalMission == null && quest.CategoryId == QuestCategoryId.GlobalMission)
            {
                GlobalMission = state;
            }
            if (PvP == null && quest.CategoryId == QuestCategoryId.PvP)
            {
                PvP = state;
            }
            if (Treasure == null && quest.CategoryId == QuestCategoryId.Treasure)
            {
                Treasure = state;
            }
            if (GiftDiscount == null && quest.CategoryId == QuestCategoryId.GiftDiscount)
            {
                GiftDiscount = state;
            }
            if (quest.CategoryId == QuestCategoryId.Tournament)
            {
                Tournaments.Add(state);
            }
        }

        public void SortTournamentQuests()
        {
            // Orders tournaments by deadline, earliest first, and puts states with no deadline
            // last. For example, deadlines 5, none, 3 become 3, 5, none.
            Tournaments.Sort(new Comparison<QuestState>((t1, t2) => !t1.TimeDeadline.HasValue
                ? (!t2.TimeDeadline.HasValue ? 0 : 1)
                : !t2.TimeDeadline.HasValue ? -1 : t1.TimeDeadline.Value.CompareTo(t2.TimeDeadline.Value)));
        }

        /// <summary>
        /// Adds each delta to the first completion that has tournament data, matching by
        /// PrototypeId and QuestId and creating a missing stat entry. A null diff does nothing, and
        /// unlike AddTournamentPoints the totals are not clamped at zero.
        /// </summary>
        public void ApplyTournamentStatistics(List<TournamentStatistics> statisticsDiff)
        {
            if (statisticsDiff == null)
                return;

            foreach (var state in Tournaments)
            {
                var tournamentStats = statisticsDiff.Find(s => s.PrototypeId == state.PrototypeId && s.QuestId == state.QuestId);
                if (tournamentStats == null)
                    continue;

                foreach (var statisticsItem in tournamentStats.Statistics)
                {
                    if (state.Completions == null)
                        continue;

                    var questCompletion = state.Completions.Find(c => (c.Tournament != null));
                    if (questCompletion == null)
                        continue;
                    var questTournamentStats = questCompletion.Tournament.GatheredUserPoints.Find(i => i.StatsType == statisticsItem.StatsType);
                    if (questTournamentStats != null)
                    {
                        questTournamentStats.Value += statisticsItem.Value;
                    }
                    else
                    {
                        questCompletion.Tournament.GatheredUserPoints.Add(new TournamentStatisticsItem(statisticsItem.StatsType, statisticsItem.Value));
                    }
                }
            }
        }

        public void BuildingFinished(SceneObject obj)
        {
            var type = obj.Type;
            if (type != null && type.BuildingInfo != null && type.SaleableInfo != null &&
                type.SaleableInfo.LevelInfos != null && type.SaleableInfo.LevelInfos.Length > 0)
            {
                // Level is 1-based, so it must be between 1 and LevelInfos.Length.
                var levelInfo = type.SaleableInfo.LevelInfos[obj.Level - 1];
                if (levelInfo != null)
                {
                    // One point per ten minutes of construction: 1200 seconds gives 1200 / 60 / 10
                    // = 2 points.
                    AddTournamentPoints(TournamentStatsType.BuildingsFinished, levelInfo.ConstructionSeconds / 60.0 / 10.0);
                }
            }
        }

        public void TechnologyFinished(SceneObject obj)
        {
            var type = obj.Type;
            if (type != null && type.TechnologyInfo != null && type.SaleableInfo != null &&
                type.SaleableInfo.LevelInfos != null && type.SaleableInfo.LevelInfos.Length > 0)
            {
                var levelInfo = type.SaleableInfo.LevelInfos[obj.Level - 1];
                if (levelInfo != null)
                {
                    AddTournamentPoints(TournamentStatsType.TechnologiesFinished, levelInfo.ConstructionSeconds / 60.0 / 10.0);
                }
            }
        }

        public void ExperienceGained(double points)
        {
            AddTournamentPoints(TournamentStatsType.ExperienceGained, points);
        }

        public void DragonMonsterHit(double points)
        {
            // Raw hit points are first scaled by the configured dragon coefficient; the quest
            // weight is applied later.
            AddTournamentPoints(TournamentStatsType.DragonMonsterKilled, points* AppModel.Settings.Features.Dragon.DragonPointTournamentCoef);
        }

        public void DragonAbilityFinished(Ability ability)
        {
            if (ability != null && ability.AbilityType != null && ability.AbilityType.LevelInfos != null && ability.AbilityType.LevelInfos.Count > 0)
            {
                var levelInfo = ability.AbilityType.LevelInfos[ability.ConstructionInfo.Level - 1];
                // One point per six minutes of improvement: 720 seconds gives 720 / 60 / 6 = 2
                // points.
                var points = levelInfo.ImprovementSeconds / 60.0 / 6.0;
                AddTournamentPoints(TournamentStatsType.DragonAbilityFinished, points);
            }
        }

        /// <summary>
        /// Gives weighted points to each cached tournament. It skips a tournament that has expired,
        /// has no quest, has no weight for this stat type, or has no completion with tournament
        /// data.
        /// </summary>
        private void AddTournamentPoints(TournamentStatsType statsType, double points)
        {
            foreach (var state in Tournaments)
            {
                // A tournament with no deadline always counts; one whose deadline is before the
                // normalized current time gets nothing.
                if (state.TimeDeadline != null && state.TimeDeadline.Value < User.Normalization.Time)
                    continue;

                var quest = User.Quests[state.QuestId];
                if (quest == null)
                    continue;

                var weight = quest.StatisticsWeights.Find(w => w.StatsType == statsType);
                if (weight == null)
                    continue;

                var questCompletion = state.Completions == null ? null : state.Completions.Find(c => (c.Tournament != null));
                if (questCompletion == null)
                    continue;

                // For example, 2 raw points with a weight of 1.5 add 3.
                var addValue = points*weight.Value;

                var tournamentItem = questCompletion.Tournament.GatheredUserPoints.Find(i => i.StatsType == statsType);
                if (tournamentItem != null)
                {
                    tournamentItem.Value += addValue;
                }
                else
                {
                    tournamentItem = new TournamentStatisticsItem(statsType, addValue);
                    questCompletion.Tournament.GatheredUserPoints.Add(tournamentItem);
                }

                // Negative weights or points can lower a total, but never below zero.
                if (tournamentItem.Value < 0)
                    tournamentItem.Value = 0;
            }
        }
    }
}
