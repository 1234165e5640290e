/*
 * Builds the view-model inputs for the global events UI: localized button and state texts,
 * progress values and deadlines, and parameter objects for selector list items covering bluelight
 * events, gifts, static discounts and alliance missions. Every helper reads state through the
 * UserReadGuard passed in and compares deadlines against user.Normalization.Time as "now".
 * GetGlobalEventContextToShow collects each event kind, counts active and completed ones, and
 * picks a single event for a summary control. It chooses an active item offer first, then a gift,
 * then a discount, then whichever remaining event has the earliest deadline.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Bluelight.Data;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.GlobalEvents;
using Assets.Mobile.ViewModel.Base.Forms.Quests;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;

namespace Assets.Mobile.ViewModel.Base.Helpers 
{
    public static class GlobalEventsHelper
    {
        /// <summary>
        /// The numeric values matter because GetGlobalEventContextToShow stores them as int
        /// dictionary keys and casts the key back to EventType, so each member must keep a distinct
        /// value.
        /// </summary>
        public enum EventType
        {
            StaticDiscount = 0,
            Tournament = 1,
            AllianceMissionType = 2,
            PersonalEvent = 3,
            Bluelight = 4,
            Gift = 5,
            QuestTeaser = 6,
            AttackDefenseBoostItemOffer = 7,
        }

        /// <summary>
        /// Ordered so that position equals league id minus one, as GetGlobalMissionLeagueIdInList
        /// computes: league id 1 selects the first entry.
        /// </summary>
        public static readonly string[] LeaguesNames = {
            "forms-GlobalMission-sixLeague",
            "forms-GlobalMission-fifthLeague",
            "forms-GlobalMission-fourthLeague",
            "forms-GlobalMission-thirdLeague",
            "forms-GlobalMission-secondLeague",
            "forms-GlobalMission-firstLeague"
        };


        public static string GetStartMissionButtonText(QuestStateId stateId, bool rewardExistance)
        {
            string text = string.Empty;
            // Only New and Completed produce a key; any other state leaves the key empty before it
            // is passed to Localize. For Completed, rewardExistance chooses between the
            // claim-reward and the close-quest text.
            switch (stateId)
            {
                case QuestStateId.New:
                    text = "forms-GlobalMission-startGlobalMissionButton";
                    break;
                case QuestStateId.Completed:
                    if (rewardExistance)
                        text = "forms-questInfo-claimReward";
                    else
                        text = "forms-pvpQuest-closeQuest";
                    break;
            }

            return Localizer.Instance.Localize(text);
        }

        public static float GetCollectedPointsPercent(long collectedPoints, long requiredPoints)
        {
            // The cast to float forces floating-point division, so 250 of 1000 gives 0.25 instead
            // of the integer result 0.
            return collectedPoints / (float)requiredPoints;
        }

        public static bool IsRewardReceived(long collectedPoints, long requiredPoints)
        {
            return collectedPoints >= requiredPoints;
        }

        public static string GetCollectedPointsString(bool rewardReceived, long collectedPoints, long requiredPoints)
        {
            // Once the reward is received, only the target is shown, for example "500".
            if (rewardReceived)
                return requiredPoints.ToString(CultureInfo.InvariantCulture);

            // With no points collected the target alone is shown. Otherwise both sides go through
            // FormatHelper, so 120 of 500 shows as "120/500" in that helper's number format, while
            // the single-number branches use invariant culture.
            return collectedPoints <= 0 ? requiredPoints.ToString(CultureInfo.InvariantCulture) : string.Format("{0}/{1}", FormatHelper.FormatNumber(collectedPoints), FormatHelper.FormatNumber(requiredPoints));
        }

        public static bool CheckIfTreasureBoxCanBeShown(UserReadGuard user)
        {
            return user.GlobalEvents.Treasure != null || user.GlobalEvents.GiftDiscount != null;
        }

        public static int ConvertDropDownIndexIntoRatingId(int val)
        {
            // Drop-down positions start at 0 and rating ids at 1, so index 0 maps to rating id 1.
            return val + 1;
        }

        public static TimeSpan? GetMissionTime(UserReadGuard user)
        {
            // Yields null when there is no global mission or it has no deadline. Otherwise it
            // returns deadline minus normalized now, which is negative once the deadline has
            // passed.
            return (user.GlobalEvents.GlobalMission == null)
                       ? null
                       : (user.GlobalEvents.GlobalMission.TimeDeadline != null)
                             ? (TimeSpan?) (user.GlobalEvents.GlobalMission.TimeDeadline - user.Normalization.Time)
                             : null;
        }

        public static TimeSpan? GetTreasureBoxOrGiftDiscountTime(UserReadGuard user)
        {
            if (user.GlobalEvents.Treasure == null && user.GlobalEvents.GiftDiscount == null)
                return null;

            DateTime? deadLineTime = null;
            // When both exist, the treasure deadline takes precedence over the gift discount
            // deadline.
            if (user.GlobalEvents.Treasure != null)
                deadLineTime = user.GlobalEvents.Treasure.TimeDeadline;
            else if (user.GlobalEvents.GiftDiscount != null)
                deadLineTime = user.GlobalEvents.GiftDiscount.TimeDeadline;

            // The DateTime? subtraction is lifted, so a null deadline also gives null instead of
            // throwing.
            return deadLineTime != null
                       ? (TimeSpan?)(deadLineTime - user.Normalization.Time)
                       : null;
        }

        public static string GetBonusName(UserReadGuard user, QuestState questState)
        {
            if (questState == null)
                return string.Empty;

            int questId = questState.QuestId;
            // Quest lookup by the state's QuestId; a missing quest or a null state both give an
            // empty name.
            return user.Quests[questId] != null ? user.Quests[questId].GlobalMissionBonusName : string.Empty;            
        }

        public static string GetBonusDescription(UserReadGuard user, QuestState questState)
        {
            if (questState == null)
                return string.Empty;

            int questId = questState.QuestId;
            var quest = user.Quests[questId];
            return quest != null ? quest.GlobalMissionBonusDescription : string.Empty;          
        }

        /// <summary>
        /// Получаем название лиги по ID.
        /// Тут же проверяем корректность наших данных. В противном случае выпадет эксепш - ArgumentOutOfRangeException, при попытке обратиться к массиву по несуществующему индексу.
        /// </summary>
        public static string GetGlobalMissionLeagueName(int leagueId)
        {
            // The index arrives already clamped, so an unknown league id such as 0 or 7 shows the
            // first entry instead of failing.
            int index = GetGlobalMissionLeagueIdInList(leagueId);
            return Localizer.Instance.Localize(LeaguesNames[index]);
        }

        public static int GetGlobalMissionLeagueIdInList(int leagueId)
        {
            int index = leagueId - 1;
            // Ids outside 1..LeaguesNames.Length fall back to index 0; for example leagueId 3
            // gives index 2.
            return index >= 0 && index < LeaguesNames.Length ? index : 0; 
        }

        public static double GetRangeProgressValue(List<long> values, long currVal)
        {
            // The values are thresholds in ascending order, and each range between consecutive
            // thresholds fills an equal share of the bar. For values [100, 300] and currVal 200
            // the share is 0.5 per range. The copy becomes [0,100,300], and the first range is
            // full (0.5). The second range is half done: 100 progress over a range of 200 adds
            // 0.25, giving 0.75.
            int rangesCount = values.Count;
            double value = 0;

            // No thresholds means no progress; this also avoids dividing 1 by zero.
            if (rangesCount == 0)
                return value;

            float fillValue = 1f / rangesCount;
            // 0 is inserted into a copy, so the caller's list is not modified.
            values = new List<long>(values);
            values.Insert(0, 0);

            for (int i = 0; i < values.Count; i++)
            {
                int nextIndex = i + 1;
                bool hasNextAmount = nextIndex != values.Count;

                // The last threshold has no upper bound, so values at or past it enter this
                // branch, and range falls back to the threshold itself.
                if (currVal >= values[i] && (!hasNextAmount || currVal < values[nextIndex]))
                {
                    long range = hasNextAmount ? values[nextIndex] - values[i] : values[i];
                    long progress = currVal - values[i];
                    double percentForCurrentRange = progress / (double)range;
                    value += percentForCurrentRange * fillValue;

                    break;
                }

                // Every range fully below currVal adds a whole share before the loop moves on.
                value += fillValue;
            }

            // Values beyond the last threshold can exceed 1: with [100, 300] and currVal 400 the
            // sum is 1 + 100/300 * 0.5, about 1.17. The result is therefore capped at 1.
            return !(value > 1) ? value : 1;
        }

        public static double GetRangeProgressValue(IEnumerable<double> values, double currVal)
        {
            // The casts to long truncate toward zero, so 2.9 becomes 2 before the thresholds are
            // compared.
            return GetRangeProgressValue(values.Select(v => (long)v).ToList(), (long) currVal);
        }

        public static string GetDurationString(TimeSpan time)
        {
            // Zero or negative durations, for example an expired deadline, give an empty string.
            return time.TotalSeconds > 0 ? FormatHelper.GetDateTimeString(time, DateFormatModes.ThreeValues) : string.Empty;
        }

        public static string GetQuestStateText(QuestStateId stateId)
        {
            switch (stateId)
            {
                case QuestStateId.New:
                    return Localizer.Instance.Localize("forms-globalEventSelector-questState-new");
                case QuestStateId.Completed:
                    return Localizer.Instance.Localize("forms-tournamentsSelector-completed");
                default:
                    return string.Empty;
            }
        }

        public static string GetAllianceMissionStateText(AllianceMissionState stateId)
        {
            return stateId == AllianceMissionState.Completed
                       ? Localizer.Instance.Localize("forms-tournamentsSelector-completed")
                       : string.Empty;
        }


        public static IEnumerable<GlobalEventSelectorItemContext.Params> GetBlueLightStates(UserReadGuard user, bool showBankButton, Action expiredCallback)
        {
            // Lazy iterator: the Active and not-yet-ended filter reads the user's time when the
            // caller enumerates, not when this method is called. The showBankButton flag travels
            // in AdditionalParameter.
            foreach (BluelightState winsChanceStates in user.Bluelight.States.Where(bs => bs.StateId == BluelightStateId.Active && bs.EndTime > user.Normalization.Time))
            {
                yield return new GlobalEventSelectorItemContext.Params
                    {
                        State = null,
                        EventId = winsChanceStates.EventId,
                        AdditionalParameter = showBankButton,
                        UsageType = GlobalEventSelectorItemContext.UsageType.ListItem,
                        EventType = EventType.Bluelight,
                        OnDurationFinish = expiredCallback
                    };
            }
        }

        public static IEnumerable<GlobalEventSelectorItemContext.Params> GetGiftsStates(UserReadGuard user, Action expiredCallback)
        {
            // Select is lazy, so gift states are read on enumeration; each item carries the quest
            // state itself.
            return user.Quests.GetGiftStates().Select(questState => new GlobalEventSelectorItemContext.Params
                {
                    State = questState,
                    UsageType = GlobalEventSelectorItemContext.UsageType.ListItem,
                    OnDurationFinish = expiredCallback
                });
        }

        public static IEnumerable<GlobalEventSelectorItemContext.Params> GetStaticDiscountsList(UserReadGuard user, Action onDurationFinished)
        {
            // Returns null, not an empty sequence, when the user has no static discounts.
            if (user.GlobalEvents.StaticDiscounts == null)
                return null;

            // Upcoming discounts are ordered by start time and listed before active discounts,
            // which are ordered by expiration time. Finished discounts match neither filter and
            // are dropped.
            var list = user.GlobalEvents.StaticDiscounts.GetAll().Where(d => GetDiscountEventState(user, d) == GlobalEventState.Teaser).OrderBy(d => d.StartTime);
            var listActive = user.GlobalEvents.StaticDiscounts.GetAll().Where(d => GetDiscountEventState(user, d) == GlobalEventState.Active).OrderBy(d => d.ExpirationTime);
            return CreateDiscountsContextsList(user, list, onDurationFinished).Concat( CreateDiscountsContextsList(user, listActive, onDurationFinished));

        }

        public static IEnumerable<GlobalEventSelectorItemContext.Params> GetAllianceMissionsContextList(UserReadGuard user)
        {
            // Yields at most one item: the mission chosen by GetAllianceMissionToShow.
            var missionToShow = GetAllianceMissionToShow(user);
            
            if (missionToShow == null)
                yield break;

            yield return GetGlobalEventAllianceMissionItemContext(missionToShow.Id);
        }

        public static List<GlobalEvent> GetGlobalEventQuestTeasers(UserReadGuard user)
        {
            // Null when there are no upcoming quests, while an upcoming list where none qualifies
            // gives an empty list. Callers must handle both.
            if (user.GlobalEvents.UpcomingGlobalEventQuests.IsNullOrEmpty())
                return null;

            return user.GlobalEvents.UpcomingGlobalEventQuests.Where(q => IsAvailableQuestTeaser(user, q)).ToList();
        }

        private static bool IsAvailableQuestTeaser(UserReadGuard user, GlobalEvent globalEvent)
        {
            // A teaser needs a membership in an alliance that is not being deleted, and a start
            // date that is still in the future.
            return user.Alliance.HasAlliance && !user.Alliance.DeletionInProgress && globalEvent.DateFilter != null &&
                   globalEvent.DateFilter.DateFrom != null && globalEvent.DateFilter.DateFrom > user.Normalization.Time;
        }

        private static IEnumerable<GlobalEventSelectorItemContext.Params> CreateDiscountsContextsList(UserReadGuard user, IEnumerable<Discount> discounts, Action onDurationFinished )
        {
            if (discounts == null)
                yield break;

            foreach (Discount discount in discounts)
            {
                yield return new GlobalEventSelectorItemContext.Params
                    {
                        EventStateId = GetDiscountEventState(user, discount),
                        Discount = discount,
                        UsageType = GlobalEventSelectorItemContext.UsageType.ListItem,
                        EventType = EventType.StaticDiscount,
                        OnDurationFinish = onDurationFinished
                    };
            }
        }

        /// <summary>
        /// Each event kind that has something to show puts its deadline into times, keyed by the
        /// EventType value. Each key is added at most once per call, so Dictionary.Add cannot meet
        /// a duplicate key. When includeCompleted is false, completed tournaments, personal events
        /// and alliance missions are left out of times but still counted.
        /// </summary>
        public static GlobalEventSelectorItemContext GetGlobalEventContextToShow(UserReadGuard user, Action onDurationFinished, bool includeCompleted)
        {
            var times = new Dictionary<int, DateTime>();                     
            var offerIsActive = AttackDefenseBoostItemOfferHelper.CheckIsOfferActive(user);

            var questList = user.Quests.GetGiftStates();
            var giftCount = questList.Count;
            // LastOrDefault after a descending sort takes the gift with the smallest deadline;
            // under the default comparer a null deadline counts as smallest.
            var giftState = questList.OrderByDescending(q => q.TimeDeadline).LastOrDefault();
            // The count covers every active, unexpired bluelight, while only the one returned by
            // GetActive supplies a deadline.
            var bluelightActiveCount = user.Bluelight.States.Count(s => s.StateId == BluelightStateId.Active && s.EndTime > user.Normalization.Time);
            var bluelightActiveState = user.Bluelight.GetActive();
            if (bluelightActiveState != null)
                times.Add((int) EventType.Bluelight, bluelightActiveState.EndTime);

            var betaGlobalEventQuestTeasers = GetGlobalEventQuestTeasers(user);
            var betaQuestTeasersCount = betaGlobalEventQuestTeasers != null ? betaGlobalEventQuestTeasers.Count : 0;
            var betaQuestTeaserToShow = betaGlobalEventQuestTeasers == null ? null : betaGlobalEventQuestTeasers.FirstOrDefault();

            var quests = TournamentHelper.GetTournamentsToShow(user).ToList();
            var tournamentsInProgressCount = quests.Count(t => t.StateId != QuestStateId.Completed);
            var tournamentsCompletedCount = quests.Count(t => t.StateId == QuestStateId.Completed);
            // && binds tighter than ||, so with includeCompleted the first tournament is taken
            // whatever its state. Otherwise it must be unfinished and have a deadline still in the
            // future.
            var state = quests.FirstOrDefault(t => includeCompleted || t.StateId != QuestStateId.Completed && t.TimeDeadline != null && t.TimeDeadline.Value > user.Normalization.Time);
            if (state != null && state.TimeDeadline != null)
                times.Add((int) EventType.Tournament, state.TimeDeadline.Value);

            var alliancesMissionsToShow = GetAllianceMissionToShow(user);
            bool hasAllianceMission = alliancesMissionsToShow != null;
            bool missionCompleted = hasAllianceMission && alliancesMissionsToShow.MissionState == AllianceMissionState.Completed;
            // Convert.ToInt32 turns each flag into 0 or 1 so the single alliance mission can be
            // added into the totals below.
            int inProgress = Convert.ToInt32(hasAllianceMission);
            int active = Convert.ToInt32(hasAllianceMission && !missionCompleted);
            int completed = Convert.ToInt32(missionCompleted);
            if (alliancesMissionsToShow != null)
            {
                // A completed mission enters times only on the includeCompleted pass.
                if (includeCompleted || !missionCompleted)
                    times.Add((int)EventType.AllianceMissionType, alliancesMissionsToShow.DateTo);
            }

            var personalEvents = QuestsFilterHelper.GetPersonalEventQuests(user).ToList();
            var personalEventParamsCount = personalEvents.Count(t => t.StateId != QuestStateId.Completed);
            var personalEventCompletedCount = personalEvents.Count(q => q.StateId == QuestStateId.Completed);
            // OrderBy places null deadlines first. When the chosen event has no deadline,
            // DateTime.MaxValue is stored at the next line so it loses the earliest-deadline
            // choice to any dated event.
            var personalEventStateToShow = personalEvents.OrderBy(q => q.TimeDeadline).FirstOrDefault(q => includeCompleted || q.StateId != QuestStateId.Completed);
            if (personalEventStateToShow != null)
                times.Add((int) EventType.PersonalEvent, personalEventStateToShow.TimeDeadline ?? DateTime.MaxValue);

            GlobalEventState discountType = GlobalEventState.Active;

            // Discounts that are not finished include both active ones and upcoming teasers, and
            // all of them count toward count.
            var globalDiscounts = user.GlobalEvents.StaticDiscounts.GetAll().Where(d => GetDiscountEventState(user, d) != GlobalEventState.Finished).ToList();
            var activeDiscounts = globalDiscounts.Where(d => GetDiscountEventState(user, d) == discountType).OrderBy(d => d.ExpirationTime).ToList();
            var discountsCount = activeDiscounts.Count;
            var nearestDiscount = activeDiscounts.FirstOrDefault();
            // count is every known event including completed ones. It decides whether a second
            // pass is worth trying and whether the control can be a single list item.
            var count = giftCount + globalDiscounts.Count + betaQuestTeasersCount + quests.Count + bluelightActiveCount + personalEvents.Count + inProgress;
            // If nothing qualifies on the first pass, the method repeats with completed events
            // included. The second call has includeCompleted true, so it cannot reach this branch
            // again.
            if (giftState == null && times.Count == 0 && !includeCompleted && !offerIsActive)
                return count <= 0 ? null : GetGlobalEventContextToShow(user, onDurationFinished, true);

            // An upcoming discount is considered only when there is no active discount and no
            // other dated event.
            if (nearestDiscount == null && times.Count == 0)
            {
                discountType = GlobalEventState.Teaser;
                nearestDiscount = globalDiscounts.OrderBy(d => d.StartTime).FirstOrDefault(d => GetDiscountEventState(user, d) == discountType);
            }

            // The expiration time is stored even for a teaser discount, so its position among
            // deadlines depends on when it ends, not when it starts.
            if (nearestDiscount != null)
                times.Add((int) EventType.StaticDiscount, nearestDiscount.ExpirationTime);

            // A quest teaser joins the candidates only when exactly one other deadline is already
            // present.
            if (betaGlobalEventQuestTeasers != null && betaQuestTeaserToShow != null && betaQuestTeaserToShow.DateFilter != null && betaQuestTeaserToShow.DateFilter.DateTo != null && times.Count == 1)
                times.Add((int) EventType.QuestTeaser, betaQuestTeaserToShow.DateFilter.DateTo.Value);

            if (giftState == null && times.Count == 0 && !offerIsActive)
                return null;

            // amount counts events that can still be acted on: the offer, active discounts,
            // teasers, unfinished tournaments, an unfinished alliance mission, unfinished personal
            // events and active bluelights. completedAmount counts gifts and finished events.
            var amount = (offerIsActive ? 1 : 0) + discountsCount + betaQuestTeasersCount + tournamentsInProgressCount + active + personalEventParamsCount + bluelightActiveCount;
            var completedAmount = giftCount + tournamentsCompletedCount + completed + personalEventCompletedCount;
            // A discount wins when it is the only dated candidate or when it is active. An
            // upcoming discount that shares times with another event falls through to the deadline
            // comparison.
            var showTeaser = nearestDiscount != null && (times.Count == 1 || discountType == GlobalEventState.Active );

            EventType eventType;
            if (offerIsActive)
                eventType = EventType.AttackDefenseBoostItemOffer;
            else if (giftCount > 0)
                eventType = EventType.Gift;
            else if (showTeaser)
                eventType = EventType.StaticDiscount;
            else
            {
                // times cannot be empty here: reaching this point means there is no offer and no
                // gift, and the earlier return handles that case with an empty times.
                KeyValuePair<int, DateTime> kvp = times.OrderBy(g => g.Value).FirstOrDefault();
                eventType = (EventType) kvp.Key;
            }

            // && binds tighter than ||, so the includeCompleted condition applies only to
            // PersonalEvent. A lone event of the listed kinds is shown as a list item, and
            // anything else as a sector button.
            var usageType = (count == 1 && (eventType == EventType.Tournament ||
                                            eventType == EventType.AllianceMissionType ||
                                            eventType == EventType.QuestTeaser ||
                                            eventType == EventType.PersonalEvent && !includeCompleted))
                                ? GlobalEventSelectorItemContext.UsageType.ListItem
                                : GlobalEventSelectorItemContext.UsageType.SectorButton;

            var itParams = new GlobalEventSelectorItemContext.Params
                {
                    Amount = amount,
                    GeneralEventsAmount = count,
                    CompletedGlobalEventsCount = completedAmount,
                    UsageType = usageType,
                    EventType = eventType
                };

            // Every branch fills the shared itParams with the payload its context needs (discount,
            // teaser, quest state or event id) before Set reads it.
            switch (eventType)
            {
                case EventType.AttackDefenseBoostItemOffer:
                    var itemOfferContext = new GlobalEventAttackDefenseBoostItemOfferContext();
                    itemOfferContext.Set(user, itParams);
                    itemOfferContext.SetCallback(onDurationFinished);

                    return itemOfferContext;

                case EventType.StaticDiscount:
                    var discountContext = new GlobalEventDiscountItemContext();
                    itParams.Discount = nearestDiscount;
                    discountContext.Set(user, itParams);
                    discountContext.SetCallback(onDurationFinished);

                    return discountContext;

                case EventType.QuestTeaser:
                    var questTeaserContext = new GlobalEventQuestTeaserItemContext();
                    itParams.Event = betaQuestTeaserToShow;
                    questTeaserContext.Set(user, itParams);
                    questTeaserContext.SetCallback(onDurationFinished);

                    return questTeaserContext;

                case EventType.Tournament:
                    var tournamentContext = new GlobalEventTournamentItemContext();
                    itParams.State = state;
                    tournamentContext.Set(user, itParams);
                    tournamentContext.SetCallback(onDurationFinished);

                    return tournamentContext;

                case EventType.AllianceMissionType:
                    if (alliancesMissionsToShow == null)
                        return null;

                    var allianceMissionContext = new GlobalEventAllianceMissionItemContext();                    
                    itParams.EventId = alliancesMissionsToShow.Id;
                    allianceMissionContext.Set(user, itParams);
                    allianceMissionContext.SetCallback(onDurationFinished);

                    return allianceMissionContext;

                case EventType.PersonalEvent:
                    var personalEventContext = new GlobalEventPersonalEventItemContext();
                    itParams.State = personalEventStateToShow;
                    personalEventContext.Set(user, itParams);

                    return personalEventContext;

                case EventType.Bluelight:
                    if (bluelightActiveState == null)
                        return null;

                    var bluelightContext = new BlueLightItemContext();
                    itParams.EventId = bluelightActiveState.EventId;
                    itParams.AdditionalParameter = false;
                    bluelightContext.Set(user, itParams);

                    return bluelightContext;

                case EventType.Gift:
                    var giftContext = new GiftItemContext();
                    itParams.State = giftState;
                    giftContext.Set(user, itParams);
                    giftContext.SetCallback(onDurationFinished);

                    return giftContext;
                default:
                    return null;
            }
        }

        public static GlobalEventState GetDiscountEventState(UserReadGuard user, Discount discount)
        {
            // Expiration is checked first, so a discount whose start and end are both past is
            // Finished. An end equal to now still counts as Active, and a start after now makes it
            // a Teaser.
            return discount.ExpirationTime < user.Normalization.Time ? GlobalEventState.Finished : (discount.StartTime > user.Normalization.Time  ? GlobalEventState.Teaser : GlobalEventState.Active);
        }

        private static GlobalEventSelectorItemContext.Params GetGlobalEventAllianceMissionItemContext(long missionId)
        {
            return new GlobalEventSelectorItemContext.Params()
                {
                    EventId = missionId,
                    UsageType = GlobalEventSelectorItemContext.UsageType.ListItem,
                    EventType = EventType.AllianceMissionType
                };    
        }

        private static AllianceMission GetAllianceMissionToShow(UserReadGuard user)
        {
            if (!user.Alliance.HasAlliance)
                return null;

            // A completed mission stays visible only while the user's record for it exists, its
            // outro has not been shown, and some progress was made. In every other case the
            // current mission is shown.
            var completedMission = AllianceMissionsHelper.GetCompletedAllianceMission(user);
            if (completedMission == null)
                return user.Alliance.Missions.GetCurrentMission();

            var missionForUser = user.Alliance.Missions.GetUserAllianceMission(user.Alliance.Id, completedMission.Id);
            // The progress is truncated to int, so any total below 1 counts as no progress.
            var missionProgress = (int)user.Alliance.Missions.GetAllProgress(completedMission);
            if (missionForUser != null && missionForUser.State != AllianceMissionState.OutroShown && missionProgress > 0)
                return completedMission;

            return user.Alliance.Missions.GetCurrentMission();
        }
    }
}
