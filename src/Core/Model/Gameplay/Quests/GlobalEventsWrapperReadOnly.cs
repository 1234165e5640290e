/*
 * Read-only view of the user's global-event quest states, with tournament scoring helpers. The
 * constructor creates the Tournaments list and StaticDiscounts empty, and the single-event slots
 * have protected setters for subclasses. The helpers look up the quest definition through
 * User.Quests by QuestState.QuestId. They then choose between a personal points scale and an
 * alliance scale picked by alliance size; the personal scale always takes precedence when present.
 * GetTournamentPointsToBonusCoeff returns null when data is missing, while GetTournamentMultiplier
 * and GetTournamentCollectedPoints throw.
 */
namespace Assets.Core.Model.Gameplay.Quests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Assets.Core.Model.Gameplay.Quests.Completions;
    using Assets.Core.Model.Gameplay.Quests.Data;

    public abstract class GlobalEventsWrapperReadOnly
    {
        /// <summary>
        /// Source of quest definitions, tournament completions and normalized time for every helper
        /// below.
        /// </summary>
        protected readonly UserWrapper User;

        protected GlobalEventsWrapperReadOnly(UserWrapper user)
        {
            this.User = user;
            this.Tournaments = new List<QuestState>();
            this.StaticDiscounts = new StaticDiscounts();
        }

        public StaticDiscounts StaticDiscounts { get; private set; }

        public QuestState GlobalMission { get; protected set; }

        public QuestState PvP { get; protected set; }

        public QuestState Treasure { get; protected set; }

        public QuestState GiftDiscount { get; protected set; }

        public List<QuestState> Tournaments { get; private set; }

        /// <summary>
        /// Not set by the constructor, so it stays null until a subclass assigns it.
        /// </summary>
        public List<GlobalEvent> UpcomingGlobalEventQuests { get; protected set; }

        /// <summary>
        /// Returns the first state that has a tournament completion and whose quest's
        /// StatisticsWeights include the given type, or null. When oredrByDeadline is set, it first
        /// drops completed states and those with no deadline or one already past the user's
        /// normalized time, then sorts latest deadline first. E.g. deadlines 2 h and 5 h ahead put
        /// the 5 h state first. Otherwise the list order is kept.
        /// </summary>
        public QuestState GetFirstTournament(TournamentStatsType statisticsType, bool oredrByDeadline = false)
        {
            var states = this.Tournaments;
            if (oredrByDeadline)
            {
                states = this.Tournaments.Where(t => t.StateId != QuestStateId.Completed && t.TimeDeadline.HasValue && t.TimeDeadline.Value > this.User.Normalization.Time).OrderByDescending(t => t.TimeDeadline.Value).ToList();
            }

            foreach (var state in states)
            {
                if (state.Completions == null)
                {
                    continue;
                }

                // Any completion with tournament data counts here, whereas the scale helpers look
                // only at Completions[0].
                var completion = state.Completions.Find(c => c.Tournament != null);
                if (completion == null)
                {
                    continue;
                }

                var quest = this.User.Quests[state.QuestId];
                if (quest.StatisticsWeights != null && quest.StatisticsWeights.Exists(w => w.StatsType == statisticsType))
                {
                    return state;
                }

            }

            return null;
        }

        /// <summary>
        /// Guarded entry to GetTournamentMultiplier: it returns null instead of calling it when the
        /// state, its quest, the first completion's tournament data or both scales are missing.
        /// QuestState.Update compares two results of this call.
        /// </summary>
        public double? GetTournamentPointsToBonusCoeff(QuestState questState)
        {
            if (questState == null)
                return null;

            var quest = this.User.Quests[questState.QuestId];
            var bonusScale = this.GetTournamentPointsToBonusSacle(questState);
            var allianceBonusScale = this.GetAllianceTournamentPointsToBonusScale(questState);
            if (quest == null ||
                questState.Completions == null ||
                questState.Completions.Count == 0 ||
                questState.Completions[0].Tournament == null ||
                (bonusScale == null && allianceBonusScale == null))
            {
                return null;
            }

            return this.GetTournamentMultiplier(questState);
        }

        /// <summary>
        /// Finds the tournament completion and asks the chosen scale for GetPrev of the collected
        /// points, with 1 as the second argument. The personal scale uses OverallPoints and the
        /// alliance scale uses AllianceOverallPoints. Throws ArgumentNullException on a null state,
        /// and ArgumentException when no completion or no usable scale exists.
        /// </summary>
        public double GetTournamentMultiplier(QuestState state)
        {
            if (state == null)
            {
                throw new ArgumentNullException("state");
            }

            var user = this.User.Quests.GetCompletionByTournament(state);
            if (user == null)
            {
                throw new ArgumentException("state");
            }

            var tournamentPointsToBonusCoeff = this.GetTournamentPointsToBonusSacle(state);
            var tournamentAlliancePointsToBonusCoeff = this.GetAllianceTournamentPointsToBonusScale(state);

            // The personal scale wins whenever it exists with items; the alliance scale is used
            // only without it.
            if (tournamentPointsToBonusCoeff != null)
            {
                return tournamentPointsToBonusCoeff.GetPrev(user.OverallPoints, 1);
            }

            if (tournamentAlliancePointsToBonusCoeff != null)
            {
                return tournamentAlliancePointsToBonusCoeff.GetPrev(user.AllianceOverallPoints, 1);
            }

            throw new ArgumentException("state");
        }

        /// <summary>
        /// Same checks and scale precedence as GetTournamentMultiplier, but returns the raw points
        /// the scale would be read with instead of the scale value.
        /// </summary>
        public double GetTournamentCollectedPoints(QuestState state)
        {
            if (state == null)
            {
                throw new ArgumentNullException("state");
            }

            var user = this.User.Quests.GetCompletionByTournament(state);
            if (user == null)
            {
                throw new ArgumentException("state");
            }

            var tournamentPointsToBonusCoeff = this.GetTournamentPointsToBonusSacle(state);
            var tournamentAlliancePointsToBonusCoeff = this.GetAllianceTournamentPointsToBonusScale(state);

            if (tournamentPointsToBonusCoeff != null)
            {
                return user.OverallPoints;
            }

            if (tournamentAlliancePointsToBonusCoeff != null)
            {
                return user.AllianceOverallPoints;
            }

            throw new ArgumentException("state");
        }

        /// <summary>
        /// Returns the quest's personal scale, or null when the state, the quest, the scale or its
        /// items are missing or empty, so callers need only one null check.
        /// </summary>
        private Scale<long, double> GetTournamentPointsToBonusSacle(QuestState state)
        {
            if (state == null)
                return null;

            var quest = this.User.Quests[state.QuestId];
            return quest == null ||
                quest.TournamentPointsToBonusCoeff == null ||
                quest.TournamentPointsToBonusCoeff.Items == null ||
                quest.TournamentPointsToBonusCoeff.Items.Count == 0
                ? null
                : quest.TournamentPointsToBonusCoeff;
        }

        /// <summary>
        /// Requires tournament data on the first completion, takes its AllianceMembersCount and
        /// returns the first alliance scale whose range covers it, or null when none matches or the
        /// match has no items.
        /// </summary>
        private Scale<long, double> GetAllianceTournamentPointsToBonusScale(QuestState state)
        {
            if (state == null ||
                state.Completions == null ||
                state.Completions.Count == 0 ||
                state.Completions[0].Tournament == null)
            {
                return null;
            }

            var quest = this.User.Quests[state.QuestId];
            if (quest == null ||
                quest.TournamentAlliancePointsToBonusCoeff == null)
            {
                return null;
            }

            var allianceMembersCount = state.Completions[0].Tournament.AllianceMembersCount;
            // Range test is Min <= count <= Max, but a count of 0 skips the lower bound. E.g. with
            // ranges 1–10 and 11–50, count 12 picks the second, and count 0 picks the first, 1–10.
            var scale = quest.TournamentAlliancePointsToBonusCoeff.Find(s => (s.AllianceMembersCountMin <= allianceMembersCount || allianceMembersCount == 0) && s.AllianceMembersCountMax >= allianceMembersCount);
            return scale == null ||
                scale.Items == null ||
                scale.Items.Count == 0
                ? null
                : scale;
        }
    }
}
