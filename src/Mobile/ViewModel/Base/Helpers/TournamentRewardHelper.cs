/*
 * Turns tournament bonus scales into the reward structures and view parameters that tournament
 * reward forms display. A bonus scale maps point thresholds to lists of alternative prizes.
 * GetTournamentReward pivots it into a TournamentReward whose optional items each hold one
 * alternative across all thresholds, and the step methods then find the user's position on those
 * thresholds and build per-step parameters. GetTournamentTrophyParams and GetTournamentBonusScale
 * filter the scales, hiding unreached ones once a tournament is completed, and take collected
 * points from the first quest completion. The remaining methods localize captions and step text
 * and combine selected or rating prizes; the helper's methods are static and keep no state.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
    /// <summary>
    /// Inputs for GetTournamentTrophyParams: BonusScaleCoeff scales each scale when scaling is
    /// requested and, with CollectedPoints, is copied into every produced item; QuestState needs a
    /// tournament entry in its first completion or nothing is produced.
    /// </summary>
    public class TournamentTrophyGroupParams
    {
        public IEnumerable<BonusScale> BonusScales;
        public QuestState QuestState;
        public Quest Quest;
        public double BonusScaleCoeff;
        public long CollectedPoints;
    }

    public static class TournamentRewardHelper
    {
        /// <summary>
        /// Tabs other than the personal and alliance ones leave the key empty, and an empty string
        /// is returned without a localizer lookup.
        /// </summary>
        public static string GetCaption(TournamentRewardContextBase.Tab tab)
        {
            var result = string.Empty;
            switch (tab)
            {
                case TournamentRewardContextBase.Tab.PersonalContribution:
                    result = "form-globalEvent-personalReward-caption";
                    break;
                case TournamentRewardContextBase.Tab.AllianceContribution:
                    result = "form-globalEvent-allianceReward-caption";
                    break;
            }

            return result != string.Empty ? Localizer.Instance.Localize(result) : result;
        }

        /// <summary>
        /// Rating-only tournaments ignore the tab and describe the reward by the league's top-user
        /// count; quest is dereferenced first, so it must not be null.
        /// </summary>
        public static string GetDescription(Quest quest, int leagueId, TournamentRewardContextBase.Tab tab)
        {
            var result = string.Empty;

            if (quest.IsRatingOnlyTournament)
            {
                var topUserCount = TournamentHelper.GetLeagueTopUsersAmount(quest.TournamentUserRatingToBonuses, leagueId); 
                return Localizer.Instance.Localize("form-globalEvent-parsonalRatingReward-description", topUserCount);
            }

            switch (tab)
            {
                case TournamentRewardContextBase.Tab.PersonalContribution:
                    result = "form-tournament-personalReward-description";
                    break;
                case TournamentRewardContextBase.Tab.AllianceContribution:
                    result = "form-tournament-allianceReward-description";
                    break;
            }

            return result != string.Empty ? Localizer.Instance.Localize(result) : result;
        }

        /// <summary>
        /// Pivots a scale of points keys to prize lists into optional items: the prize at position
        /// i under each key becomes a step of item i. Example: keys 100 → [A1, B1] and 200 → [A2,
        /// B2] give items [(100, A1), (200, A2)] and [(100, B1), (200, B2)], in the scale's
        /// enumeration order. Returns null when the scale or its Values is null.
        /// </summary>
        private static TournamentReward GetTournamentReward(BonusScale bonusScale)
        {
            if (bonusScale == null || bonusScale.Values == null)
            {
                return null;
            }

            var result = new TournamentReward { OptionalItems = new List<TournamentReward.Item>() };
            foreach (var itemsByRatingIndex in bonusScale.Items)
            {
                var rewardsByRatingIndex = itemsByRatingIndex.Value;
                for (var optionalBonusIndex = 0; optionalBonusIndex < rewardsByRatingIndex.Count; optionalBonusIndex++)
                {
                    List<TournamentReward.Item.Step> steps;
                    var optionalItems = result.OptionalItems;
                    // An item is created the first time its index appears, so an item only gets
                    // steps from the keys that have a prize at that index.
                    if (optionalBonusIndex < optionalItems.Count)
                    {
                        steps = optionalItems[optionalBonusIndex].Steps;
                    }
                    else
                    {
                        steps = new List<TournamentReward.Item.Step>();
                        result.OptionalItems.Add(new TournamentReward.Item { Steps = steps });
                    }

                    steps.Add(new TournamentReward.Item.Step { Points = itemsByRatingIndex.Key, Reward = rewardsByRatingIndex[optionalBonusIndex] });
                }
            }

            return result;
        }

        /// <summary>
        /// Reports the reward of the highest step reached and the index of the next step to reach.
        /// With step points 100, 200, 300: 50 points give null and 0, 150 give step 0's reward and
        /// 1, and 300 or more give step 2's reward and 2. Null points give step 0's reward and 0; a
        /// null item or no steps give null and 0.
        /// </summary>
        public static void GetCurrentRewardItem(
            TournamentReward.Item tournamentRewardItem,
            long? currectCollectedPoints,
            out UserPrize bonus,
            out int stepIndex)
        {
            bonus = null;
            stepIndex = 0;
            if (tournamentRewardItem == null || tournamentRewardItem.Steps == null)
            {
                return;
            }

            for (var i = 0; i < tournamentRewardItem.Steps.Count; i++)
            {
                var step = tournamentRewardItem.Steps[i];
                var prev = i == 0 ? null : tournamentRewardItem.Steps[i - 1];
                if (currectCollectedPoints == null)
                {
                    bonus = step.Reward;
                    stepIndex = i;
                    return;
                }

                // Points lie between the previous threshold, inclusive, and this one, so this step
                // is next and the previous step's reward, if any, is the one earned.
                if (currectCollectedPoints != null && currectCollectedPoints < step.Points && (prev == null || currectCollectedPoints >= prev.Points))
                {
                    bonus = prev != null ? prev.Reward : null;
                    stepIndex = i;
                    return;
                }

                // Only the last step, with its points reached, falls through and is reported as
                // both earned and current.
                if (i != tournamentRewardItem.Steps.Count - 1 || currectCollectedPoints < step.Points)
                {
                    continue;
                }

                bonus = step.Reward;
                stepIndex = i;
            }
        }

        /// <summary>
        /// True when the user has a tournament completion and any of these holds: the user's points
        /// give a non-null GetPrev on a personal scale, the alliance's overall points do so on an
        /// alliance scale, or the ratings hold an alliance prize for the alliance league.
        /// </summary>
        public static bool CheckRewardExistance(UserReadGuard user, Quest quest, QuestState questState, int userCollectedPoints)
        {
            if (quest == null || questState == null)
            {
                return false;
            }
            
            var userQuestCompletionTournament = user.Quests.GetCompletionByTournament(questState);
            if (userQuestCompletionTournament == null)
            {
                return false;
            }

            if (quest.TournamentUserPointsBonuses != null)
            {
                foreach (var bonusScale in quest.TournamentUserPointsBonuses)
                {
                    if (bonusScale.GetPrev(userCollectedPoints) != null)
                    {
                        return true;
                    }
                }
            }

            var alliancePointsBonuses = TournamentHelper.GetTournamentAlliancePointsBonuses(user, quest, questState);
            if (alliancePointsBonuses != null)
            {
                foreach (var bonusScale in alliancePointsBonuses)
                {
                    if (bonusScale.GetPrev(userQuestCompletionTournament.AllianceOverallPoints) != null)
                    {
                        return true;
                    }
                }
            }

            if (AppModel.Ratings.GetTournamentAlliancePrize(
                    questState.PrototypeId,
                    userQuestCompletionTournament.AllianceLeague,
                    TournamentHelper.IsAllianceFlagTournament(quest)) != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the first optional item decides the result.
        /// </summary>
        private static bool CheckRewardExistance(TournamentReward tournamentReward, long currectCollectedPoints)
        {
            if (tournamentReward == null || tournamentReward.OptionalItems == null || tournamentReward.OptionalItems.Count == 0)
            {
                return false;
            }

            return CheckRewardExistance(tournamentReward.OptionalItems[0], currectCollectedPoints);
        }

        /// <summary>
        /// True when any step's threshold is reached and its reward is not empty. Example: steps
        /// (100, empty) and (200, X) give false at 150 points and true at 200.
        /// </summary>
        public static bool CheckRewardExistance(TournamentReward.Item tournamentRewardItem, long currectCollectedPoints)
        {
            if (tournamentRewardItem == null || tournamentRewardItem.Steps == null)
            {
                return false;
            }

            foreach (var step in tournamentRewardItem.Steps)
            {
                if (currectCollectedPoints >= step.Points && !step.Reward.IsEmpty())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// One empty step reward in any item makes the whole reward count as empty, as does a null
        /// reward or one with no items.
        /// </summary>
        private static bool RewardIsEmpty(TournamentReward tournamentReward)
        {
            if (tournamentReward == null || tournamentReward.OptionalItems == null || tournamentReward.OptionalItems.Count == 0)
            {
                return true;
            }

            foreach (var item in tournamentReward.OptionalItems)
            {
                foreach (var step in item.Steps)
                {
                    if (step.Reward.IsEmpty())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// With bonuses given, the first trophy of those prizes is returned as it is. With bonuses
        /// null, as GetCurrentRewardItem reports before any step is reached, the first step with a
        /// reward supplies the trophy and its amount is set to zero. Null is returned when there
        /// are no steps or no trophy.
        /// </summary>
        public static Parameters GetCurrentGeneralInfoTrophy(UserReadGuard user, TournamentReward.Item tournamentRewardItem, UserPrize bonuses)
        {
            if (tournamentRewardItem == null || tournamentRewardItem.Steps == null || tournamentRewardItem.Steps.Count == 0)
            {
                return null;
            }

            var stepsCompleted = bonuses != null;
            if (!stepsCompleted)
            {
                var firstStep = tournamentRewardItem.Steps.FirstOrDefault(v => v.Reward != null);
                if (firstStep == null)
                {
                    return null;
                }

                bonuses = firstStep.Reward;
            }

            var result = TrophiesHelper
                .GetTrophyItemContexts(
                    user,
                    bonuses,
                    new TrophiesHelper.MakerParams { ValueFormatRequired = true })
                .FirstOrDefault();

            if (result == null || stepsCompleted)
            {
                return result;
            }

            result.SetTrophyAmountZero();

            return result;
        }

        /// <summary>
        /// Builds parameters for the current and later steps, each measured from the previous
        /// threshold, with step rewards treated as cumulative. With steps (100, R1) and (250, R2),
        /// 180 points and current index 1, the entry holds R2 minus R1, 80 collected and 150
        /// required. Steps with an empty increment are skipped and null points skip every step. An
        /// index equal to Count yields an empty list, and only Count + 1 yields null.
        /// </summary>
        public static IEnumerable<TournamentTrophyStepContext.Params> GetTrophyStepsParams(TournamentReward.Item tournamentRewardItem, long? userCollectedPoints, int currentStepIndex, double bonusCoeff)
        {
            if (tournamentRewardItem == null || tournamentRewardItem.Steps == null || currentStepIndex == tournamentRewardItem.Steps.Count + 1)
            {
                return null;
            }

            var result = new List<TournamentTrophyStepContext.Params>();
            for (var i = 0; i < tournamentRewardItem.Steps.Count; i++)
            {
                if (i < currentStepIndex)
                {
                    continue;
                }

                var step = tournamentRewardItem.Steps[i];
                var prevStep = i == 0 ? null : tournamentRewardItem.Steps[i - 1];
                var prevPoints = prevStep != null ? prevStep.Points : 0;
                var stepUserPoints = userCollectedPoints - prevPoints;
                var stepPoints = step.Points - prevPoints;
                var stepItemActualReward = prevStep != null ? step.Reward.Subtract(prevStep.Reward) : step.Reward;
                if (stepItemActualReward == null || stepItemActualReward.IsEmpty() || stepUserPoints == null)
                {
                    continue;
                }

                result.Add(new TournamentTrophyStepContext.Params
                {
                    Bonuses = stepItemActualReward,
                    CollectedPoints = (long)stepUserPoints,
                    RequiredPoints = (int)stepPoints,
                    BonusScaleCoef = bonusCoeff,
                    IsCurrentStep = i == currentStepIndex,
                });
            }

            return result;
        }

        /// <summary>
        /// Builds one item per scale that survives filtering, scaling each by BonusScaleCoeff
        /// unless shouldScale is false. Rewards that hold an alliance prize go only to
        /// justAllianceRewardList, and only if the user has an alliance city; that list is created
        /// when null and handed back through ref. All other rewards go to the returned list.
        /// </summary>
        public static List<TournamentTrophyGroupItemParams> GetTournamentTrophyParams(UserReadGuard user, TournamentTrophyGroupParams parameters, ref List<TournamentTrophyGroupItemParams> justAllianceRewardList, bool shouldScale = true)
        {
            if (justAllianceRewardList == null)
            {
                justAllianceRewardList = new List<TournamentTrophyGroupItemParams>();
            }

            var result = new List<TournamentTrophyGroupItemParams>();

            if (parameters == null || parameters.BonusScales == null || parameters.QuestState == null || parameters.QuestState.Completions == null || parameters.QuestState.Completions[0].Tournament == null)
            {
                return result;
            }

            foreach (var bonusScale in parameters.BonusScales)
            {
                var finalBonusScale = shouldScale ? bonusScale.ScaleBonuses(parameters.BonusScaleCoeff) : bonusScale;
                var reward = GetTournamentReward(finalBonusScale);
                // A completed tournament hides a scale whose first option was never reached, and a
                // scale with any empty step is always hidden.
                if ((parameters.QuestState.StateId == QuestStateId.Completed && !CheckRewardExistance(reward, GetCurrentCollectedPoints(user, parameters.Quest, parameters.QuestState))) || RewardIsEmpty(reward))
                {
                    continue;
                }

                var trophyGroupItemParams = new TournamentTrophyGroupItemParams
                {
                    Reward = reward,
                    TournamentState = parameters.QuestState,
                    BonusScaleCoef = parameters.BonusScaleCoeff,
                    CollectedPoints = parameters.CollectedPoints,
                };
                if (reward != null && reward.ContainAllianceReward())
                {
                    if (user.Alliance.City.HasAllianceCity)
                    {
                        justAllianceRewardList.Add(trophyGroupItemParams);
                    }
                }
                else
                {
                    result.Add(trophyGroupItemParams);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the scaled scales the user can see: personal scales when the quest defines them,
        /// otherwise alliance scales, each multiplied by the tournament multiplier. Once the
        /// tournament is completed, scales whose first option was never reached are dropped. Null
        /// comes back when the state, quest or scales are missing.
        /// </summary>
        public static IEnumerable<BonusScale> GetTournamentBonusScale(UserReadGuard user, QuestState questState)
        {
            if (questState == null || questState.Completions == null || questState.Completions[0].Tournament == null)
            {
                return null;
            }

            var quest = user.Quests[questState.QuestId];
            if (quest == null)
            {
                return null;
            }

            var bonusScaleCoeff = TournamentHelper.GetTournamentMultiplier(user, quest, questState);
            var bonusScales = quest.TournamentUserPointsBonuses ?? TournamentHelper.GetTournamentAlliancePointsBonuses(user, quest, questState);
            var result = new List<BonusScale>();

            if (bonusScales == null)
            {
                return null;
            }

            foreach (var bonusScale in bonusScales)
            {
                var finalBonusScale = bonusScale.ScaleBonuses(bonusScaleCoeff);
                var reward = GetTournamentReward(finalBonusScale);
                if (questState.StateId == QuestStateId.Completed && !CheckRewardExistance(reward, GetCurrentCollectedPoints(user, quest, questState)))
                {
                    continue;
                }

                result.Add(finalBonusScale);
            }

            return result;
        }

        /// <summary>
        /// Picks the points that match the scales chosen in GetTournamentBonusScale: the user's
        /// total for personal scales, otherwise the alliance's overall points when alliance scales
        /// exist, otherwise 0.
        /// </summary>
        private static long GetCurrentCollectedPoints(UserReadGuard user, Quest quest, QuestState questState)
        {
            if (quest == null || questState == null || questState.Completions == null)
            {
                return 0;
            }

            var tournamentCompletion = questState.Completions[0].Tournament;
            if (quest.TournamentUserPointsBonuses != null)
            {
                return TournamentHelper.GetTotalCollectedUserPoints(tournamentCompletion.GatheredUserPoints);
            }

            var alliancePointsBonuses = TournamentHelper.GetTournamentAlliancePointsBonuses(user, quest, questState);
            if (alliancePointsBonuses != null)
            {
                return tournamentCompletion.AllianceOverallPoints;
            }

            return 0;
        }

        /// <summary>
        /// Collects distinct bonus ids in first-seen order, so ids 3, 5, 3 give [3, 5]; a single
        /// item without an id makes the whole result null.
        /// </summary>
        public static List<int> GetSelectedReward<T>(IEnumerable<TournamentTrophyGroupItemContext<T>> bonuses) where T : TournamentTrophyItemContext, new()
        {
            var result = new List<int>();
            foreach (var v in bonuses)
            {
                if (v.BonusId == null)
                {
                    return null;
                }

                if (!result.Contains(v.BonusId.Value))
                {
                    result.Add(v.BonusId.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// True once points reach the last step's threshold; a null item or an item with no steps
        /// gives false.
        /// </summary>
        public static bool CheckAllStepsComplated(TournamentReward.Item steps, long currPoints)
        {
            if (steps == null)
            {
                return false;
            }

            var last = steps.Steps.LastOrDefault();
            if (last == null)
            {
                return false;
            }

            return currPoints >= last.Points;
        }

        /// <summary>
        /// The zero-based index is shown one-based, so index 1 with 3 steps passes 2 and 3 to the
        /// localized format; completed rewards get no text.
        /// </summary>
        public static string GetStepText(int stepIndex, int maxStep, bool allStepsCompleted)
        {
            return !allStepsCompleted ? string.Format(Localizer.Instance.Localize("form-tournament-reward-currentStep"), stepIndex + 1, maxStep) : string.Empty;
        }

        /// <summary>
        /// Merges, across every scale and every points key, each prize whose BonusesId is selected,
        /// so a chosen option adds its prize at every threshold. No match gives an empty prize, and
        /// null inputs give null.
        /// </summary>
        public static UserPrize GetSelectedTournamentBonuses(IEnumerable<BonusScale> bonuses, List<int> selectedIds)
        {
            if (bonuses == null || selectedIds == null)
            {
                return null;
            }

            var resultPrize = new UserPrize();
            foreach (var bonusScale in bonuses)
            {
                foreach (var scaleItem in bonusScale.Items)
                {
                    foreach (var bonusVariant in scaleItem.Value.Where(optionalBonus => selectedIds.Contains(optionalBonus.BonusesId)))
                    {
                        resultPrize = resultPrize.Merge(bonusVariant);
                    }
                }
            }

            return resultPrize;
        }

        /// <summary>
        /// A null questState gives null; otherwise the ratings model picks the bonuses from the
        /// quest and the user's tournament completion.
        /// </summary>
        public static IEnumerable<UserPrize> GetTournamentRatingBonuses(UserReadGuard user, QuestState questState)
        {
            return questState != null ? AppModel.Ratings.GetTournamentRatingBonuses(user.Quests[questState.QuestId], user.Quests.GetCompletionByTournament(questState)) : null;
        }

        /// <summary>
        /// Starts from prize.Clone(), or a new prize when prize is null, and merges each rating
        /// prize in turn; with no rating prizes that starting prize is returned.
        /// </summary>
        public static UserPrize MergePrizeAndRatingBonuses(IEnumerable<UserPrize> userRatingPrizes, UserPrize prize)
        {
            var resultPrize = prize != null ? prize.Clone() : new UserPrize();
            if (userRatingPrizes == null)
            {
                return resultPrize;
            }

            foreach (var prizeRating in userRatingPrizes)
            {
                resultPrize = resultPrize.Merge(prizeRating);
            }

            return resultPrize;
        }
    }
}
