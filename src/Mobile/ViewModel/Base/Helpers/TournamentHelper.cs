/*
 * Turns tournament quest data (Quest definitions, QuestState entries and their
 * QuestCompletionTournament records) into what the tournament forms display: localization keys and
 * texts, point totals, reward multipliers, display states, rating rows, progress checkpoints and
 * alliance-city flag rows. GetTournamentInfoDisplayState classifies the user's alliance situation,
 * and the multiplier and bonus methods use that state to decide whether a multiplier or alliance
 * bonus applies. GetTotalCollectedUserPoints is the shared way to total a user's gathered points,
 * and several rating and state checks depend on it. Most methods read the user through a
 * UserReadGuard passed in by the caller, while the flag and rating helpers also read global
 * AppModel notes and settings, and a few open dialogs or popups through AppViewModel as a side
 * effect.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data.Tournaments;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.AllianceMissionForm;
using Assets.Mobile.ViewModel.Base.Forms.Ratings;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments.FlagsTournament;
using Navigation = Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
    /// <summary>
    /// The class has no fields. Each result comes from the arguments plus the global AppModel,
    /// Localizer and AppViewModel objects, so callers must already hold any user guard the methods
    /// take.
    /// </summary>
    public static class TournamentHelper
    {
        #region Text helper

        /// <summary>
        /// Returns a pair of localization keys: extraKey for the long helper text and key for its
        /// short part. The checks run in a fixed order: a multiplier tournament comes first, then
        /// an alliance tournament, then the stats type of the first weight.
        /// </summary>
        public static void FillTournamentHelperText(Quest quest, out string extraKey, out string key)
        {
            // GetTournamentType returns the first weight's StatsType minus one, so adding one here
            // restores that StatsType. If the quest has no weights, GetTournamentType returns -1
            // and this line gives the enum value 0.
            TournamentStatsType type = (TournamentStatsType)TournamentHelper.GetTournamentType(quest) + 1;
            // If either the alliance scale or the personal points-to-bonus scale is set, the
            // multiplier text wins over every other check, including alliance and flag
            // tournaments.
            bool withMultiplier = quest.TournamentAlliancePointsToBonusCoeff != null || quest.TournamentPointsToBonusCoeff != null;
            bool forAlliances = quest.TournamentForAlliances;

            if (withMultiplier)
            {
                extraKey = "controls-formHelper-tournamentForm-MultiplierTournament";
                key = "controls-formHelper-tournamentForm-MultiplierTournament_shortPart";
                return;
            }

            // All alliance tournaments share one text, except the flags tournament. It falls
            // through so that its own case in the switch below handles it.
            if (forAlliances && type != TournamentStatsType.AllianceCityFlags)
            {
                extraKey = "controls-formHelper-tournamentForm-AllianceTournament";
                key = "controls-formHelper-tournamentForm-LeagueTournament_shortPart";
                return;
            }

            switch (type)
            {
                case TournamentStatsType.PvP:
                    extraKey = "controls-formHelper-tournamentForm-pvpTournament";
                    key = "controls-formHelper-tournamentForm-pvpTournament_shortPart";
                    return;

                case TournamentStatsType.PvE:
                    extraKey = "controls-formHelper-tournamentForm-pveTrainedTournament";
                    key = "controls-formHelper-tournamentForm-pveTrainedTournament_shortPart";
                    return;


                case TournamentStatsType.ResourcesRobbed:
                    extraKey = "controls-formHelper-tournamentForm-resourcesRobbedTournament";
                    key = "controls-formHelper-tournamentForm-resourcesRobbedTournament_shortPart";
                    return;

                // Buildings and technologies tournaments both map to the same sector-development
                // text.
                case TournamentStatsType.BuildingsFinished:
                case TournamentStatsType.TechnologiesFinished:
                    extraKey = "controls-formHelper-tournamentForm-sectorDevelopmentTournament";
                    key = "controls-formHelper-tournamentForm-sectorDevelopmentTournament_shortPart";
                    return;

                case TournamentStatsType.ExperienceGained:
                    extraKey = "controls-formHelper-tournamentForm-experienceGainedTournament";
                    key = "controls-formHelper-tournamentForm-experienceGainedTournament_shortPart";
                    return;

                case TournamentStatsType.TowerTroopsKilled:
                    extraKey = "controls-formHelper-tournamentForm-towerTroopsKilledTournament";
                    key = "controls-formHelper-tournamentForm-towerTroopsKilledTournament_shortPart";
                    return;

                case TournamentStatsType.TroopsTrained:
                    extraKey = "controls-formHelper-tournamentForm-troopsTrainedTournament";
                    key = "controls-formHelper-tournamentForm-troopsTrainedTournament_shortPart";
                    return;

                case TournamentStatsType.DynamicMinePvP:
                    extraKey = "controls-formHelper-tournamentForm-dynamicMinePvP";
                    key = "controls-formHelper-tournamentForm-dynamicMinePvP_shortPart";
                    return;

                case TournamentStatsType.DynamicMineResourcesCollected:
                    extraKey = "controls-formHelper-tournamentForm-dynamicMineResourcesCollected";
                    key = "controls-formHelper-tournamentForm-dynamicMineResourcesCollected_shortPart";
                    return;

                case TournamentStatsType.DragonMonsterKilled:
                    extraKey = "controls-formHelper-tournamentForm-dragonMonsterKilled";
                    key = "controls-formHelper-tournamentForm-dragonMonsterKilled_shortPart";
                    return;

                case TournamentStatsType.DragonAbilityFinished:
                    extraKey = "controls-formHelper-tournamentForm-dragonAbilityFinished";
                    key = "controls-formHelper-tournamentForm-dragonAbilityFinished_shortPart";
                    return;

                case TournamentStatsType.AllianceCityFlags:
                    extraKey = "controls-formHelper-tournamentForm-allianceCityFlags";
                    key = "controls-formHelper-tournamentForm-allianceCityFlags_shortPart";
                    return;
            }

            // Types without a case fall through to here, for example UpgradeAllianceCity,
            // DowngradeEnemyAllianceCity, AllianceCityToopsKilled, and the value 0 produced when
            // there are no weights. Both outputs are then empty strings, so callers should check
            // for that before localizing.
            extraKey = key = string.Empty;
        }
        
        /// <summary>
        /// Totals the completion's gathered stats with GetTotalCollectedUserPoints, narrows the
        /// total to int, and passes it to the overload below. completion must not be null.
        /// </summary>
        public static int GetUserPoints(Quest quest, QuestCompletionTournament completion)
        {
            return GetUserPoints(quest, completion, (int)GetTotalCollectedUserPoints(completion.GatheredUserPoints));
        }

        /// <summary>
        /// When the quest has alliance point bonuses, the alliance-counted AllianceUserPoints
        /// replaces the general total. For example, a general total of 120 and AllianceUserPoints
        /// of 80.7 give 80 when bonuses exist, and 120 when they don't.
        /// </summary>
        public static int GetUserPoints(Quest quest, QuestCompletionTournament completion, int generalCollectedPoints)
        {
            return quest.TournamentAlliancePointsBonuses == null
                       ? generalCollectedPoints
                       : (int)completion.AllianceUserPoints;
        }

        /// <summary>
        /// Adds every stat value as a double and floors only once, at the end. For example, 10.6 +
        /// 20.7 = 31.3 gives 31, whereas flooring each value first would give 30. A null or empty
        /// sequence gives 0. Flooring rounds negative totals down, so -0.5 gives -1.
        /// </summary>
        public static long GetTotalCollectedUserPoints(IEnumerable<TournamentStatisticsItem> points)
        {
            if (points == null)
                return 0;

            double pointsValuesSum = 0.0;

            foreach (var point in points)
            {
                pointsValuesSum += point.Value;
            }

            pointsValuesSum = Math.Floor(pointsValuesSum);

            return (long)pointsValuesSum;
        }

        /// <summary>
        /// Looks only at the first statistics weight. The result is that weight's StatsType as an
        /// int minus one, or -1 when the list is null or empty. FillTournamentHelperText adds the
        /// one back.
        /// </summary>
        public static int GetTournamentType(Quest quest)
        {
            if (quest.StatisticsWeights == null || quest.StatisticsWeights.Count == 0)
            {
                return -1;
            }

            return (int)quest.StatisticsWeights[0].StatsType - 1;
        }

        /// <summary>
        /// If the quest, the state or its completions are missing, returns null without computing a
        /// display state. Otherwise it classifies the user and lets the overload below decide.
        /// </summary>
        public static List<BonusScale> GetTournamentAlliancePointsBonuses(UserReadGuard user, Quest quest, QuestState questState)
        {
            if (quest == null ||
                questState == null ||
                questState.Completions == null)
            {
                return null;
            }
          
            var state = GetTournamentInfoDisplayState(user, quest, questState);

            return GetTournamentAlliancePointsBonuses(quest, state);
        }

        /// <summary>
        /// The bonus list is returned only for the two active-alliance-member states. Every other
        /// state gives null, and so does a quest whose TournamentAlliancePointsBonuses is itself
        /// null.
        /// </summary>
        public static List<BonusScale> GetTournamentAlliancePointsBonuses(Quest quest, TournamentMultiplierDisplayState state)
        {
            if (state != TournamentMultiplierDisplayState.IsActiveAllianceMemberWithReward &&
                state != TournamentMultiplierDisplayState.IsActiveAllianceMemberWithMultiplier)
            {
                return null;
            }

            return quest.TournamentAlliancePointsBonuses;
        }

        /// <summary>
        /// Shows a running tournament as New during its first day when it is a flag tournament or
        /// the user has no points yet. Otherwise the stored StateId is returned. This expects
        /// state.Completions[0].Tournament to be present, because the points are totalled before
        /// any check.
        /// </summary>
        public static QuestStateId GetTournamentStateId(UserReadGuard user, QuestState state)
        {
            // The New window closes one day after TimeOpened. For example, a tournament opened at
            // 10:00 still counts at 09:59 the next day, but at 10:01 its own StateId is returned.
            DateTime deadline = state.TimeOpened.AddDays(1);
            long collectedPointsCount = GetTotalCollectedUserPoints(state.Completions[0].Tournament.GatheredUserPoints);
            Quest quest = user.Quests[state.QuestId];

            // A flag tournament is one where any weight, not just the first, has the
            // AllianceCityFlags type. A missing quest or empty weights means it is not a flag
            // tournament.
            bool isFlagTournament = quest != null &&
                                    !EnumerableUtility.IsNullOrEmpty(quest.StatisticsWeights) &&
                                    quest.StatisticsWeights.Exists(
                                        w => w.StatsType == TournamentStatsType.AllianceCityFlags);

            // The comparison is inclusive, so the exact deadline instant still falls inside the
            // New window.
            bool tournamentIsInProgress = state.StateId == QuestStateId.InProgress &&
                                          deadline >= user.Normalization.Time;

            if (tournamentIsInProgress && (isFlagTournament || collectedPointsCount == 0))
            {
                return QuestStateId.New;
            }

            return state.StateId;
        }

        /// <summary>
        /// Picks the closing text for a finished tournament. With a reward the quest's OutroText is
        /// used. Without one, rating-only tournaments get their own text. Otherwise the text
        /// depends on whether alliance bonuses exist and whether the user's own alliance points
        /// beat the requirement.
        /// </summary>
        public static string GetAutroTournamentText(bool rewardExistance, Quest quest, double allianceUserPoints, bool allianceBonusesExistence)
        {
            if (quest == null)
                    return string.Empty;
        
            if (rewardExistance)
            {
                return quest.OutroText;
            }
         
            // The requirement matters only when alliance bonuses exist. Without them the condition
            // below is already true, so the zero never decides anything.
            int reqPoints = allianceBonusesExistence ? quest.UserRequiredPoints : 0;

            if (quest.IsRatingOnlyTournament)
            {
                return Localizer.Instance.Localize("forms-tournament-onlyPersonalRating-unsuccessfullyCompleted");
            }

            // The own-points comparison is strict. With bonuses and UserRequiredPoints 100, a user
            // with exactly 100 points gets the too-low-own-points text, and 101 gets the general
            // failure text.
            return (allianceBonusesExistence == false || (allianceUserPoints > reqPoints))
                       ? Localizer.Instance.Localize("forms-tournament-unsuccessfullyCompleted-description")
                       : Localizer.Instance.Localize("forms-tournament-alliance-unsuccessfullyCompleted-tooLowOwnPoints");
        }

        /// <summary>
        /// The completed-state multiplier text appears only when the tournament both paid a reward
        /// and had a multiplier. Any other combination gives an empty string.
        /// </summary>
        public static string GetRewardMultiplierText(bool rewardExistance, bool multiplierExistance)
        {
            return (rewardExistance && multiplierExistance)
                       ? Localizer.Instance.Localize("forms-tournament-rewardMultiplier-completedState-description")
                       : string.Empty;
        }

        /// <summary>
        /// Every StateId other than Completed, New included, is shown as InProgress. A completed
        /// tournament is Won when it has a reward and Lost when it doesn't.
        /// </summary>
        public static PvpQuestState GetTournamentState(QuestStateId questStateId, bool rewardExistance)
        {
            if (questStateId != QuestStateId.Completed)
            {
                return PvpQuestState.InProgress;
            }

            return rewardExistance ? PvpQuestState.Won : PvpQuestState.Lost;
        }
        #endregion

        #region TournamentMultiplier

        /// <summary>
        /// The trial state gets a warning that the user's points are not being counted for the
        /// alliance. The three states for trials that ended after the tournament's middle share a
        /// second warning. All other states get no warning.
        /// </summary>
        public static string GetAdditionalUserWarningText(TournamentMultiplierDisplayState state)
        {                          
            switch (state)
            {
                case TournamentMultiplierDisplayState.TrialPeriod:
                    return Localizer.Instance.Localize("forms-tournament-userOnTrial-warrning-userCollectedPointsOutOfAllianceCounter");

                case TournamentMultiplierDisplayState.NoReward:
                case TournamentMultiplierDisplayState.NoMultiplier:
                case TournamentMultiplierDisplayState.NoRewardAndMultiplier:
                    return Localizer.Instance.Localize("forms-tournament-trialEndedAfterMiddle-warrning-userCollectedPointsOutOfAllianceCounter");

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Explains why the points coefficient is or isn't available. Each blocking display state
        /// has its own fixed text. The default branch covers the active, personal and None states
        /// and chooses by two things: whether an alliance scale exists, and whether the current
        /// coefficient has gone above 1.
        /// </summary>
        public static string GetMultiplierProgressExplanationText(double currentScaleCoeff, bool multiplierExistence, Quest quest, QuestState questState, TournamentMultiplierDisplayState state)
        {
            switch (state)
            {
                case TournamentMultiplierDisplayState.TrialPeriod:
                    {
                        // A trainee in a tournament that has both a multiplier and alliance point
                        // bonuses is told that reward and multiplier are both unavailable.
                        // Otherwise only the multiplier flag chooses the trainee text.
                        if (multiplierExistence && quest.TournamentAlliancePointsBonuses != null)
                        {
                            return Localizer.Instance.Localize("forms-tournament-pointsCoefficient-unavailable-userHasTraineeRank-unavailableRewardAndMultiplier");
                        }
                        else
                        {
                            return Localizer.Instance.Localize(multiplierExistence
                                       ? "forms-tournament-pointsCoefficient-unavailable-userHasTraineeRank"
                                       : "forms-tournament-pointsCoefficient-unavailable-userHasTraineeRank-noMultiplier");
                        }
                    }

                case TournamentMultiplierDisplayState.NotInAlliance:
                    {
                        return Localizer.Instance.Localize("forms-tournament-pointsCoefficient-unavailable-userNotInAlliance");
                    }

                case TournamentMultiplierDisplayState.NoReward:
                    {
                        return Localizer.Instance.Localize("forms-tournament-joinedAllianceAfterTournamentsMiddle-rewardUnavailable");
                    }

                case TournamentMultiplierDisplayState.NoMultiplier:
                    {
                        return Localizer.Instance.Localize("forms-tournament-joinedAllianceAfterTournamentsMiddle-multiplierUnavailable");
                    }

                case TournamentMultiplierDisplayState.NoRewardAndMultiplier:
                    {
                        return Localizer.Instance.Localize("forms-tournament-joinedAllianceAfterTournamentsMiddle-multiplierAndRewardUnavailable");
                    }

                default:

                    {
                        // With an alliance member-count scale, a coefficient of 1.0 or less shows
                        // the alliance explanation and 1.5 shows the reached text. Without that
                        // scale the personal explanation is used instead. Both paths share the
                        // same reached key.
                        Scale<long, double> alliancePointsToBonusCoeffScale = GetAlliancePointsToBonusCoeffScale(quest,
                            questState);

                        if (alliancePointsToBonusCoeffScale != null)
                        {
                            return currentScaleCoeff <= 1
                                       ? Localizer.Instance.Localize("forms-tournament-pointsAllianceCoefficient-explanation")
                                       : Localizer.Instance.Localize("forms-tournament-pointsCoefficient-explanation-coeffWasReached");
                        }

                        return currentScaleCoeff <= 1
                                       ? Localizer.Instance.Localize("forms-tournament-pointsCoefficient-explanation")
                                       : Localizer.Instance.Localize("forms-tournament-pointsCoefficient-explanation-coeffWasReached");

                    }
            }
        }

        /// <summary>
        /// Classifies how multiplier and reward information should be shown for this user. It
        /// expects state.Completions to have at least one entry, because the first entry's
        /// Tournament is read before any branch; that completion supplies the dates for the
        /// tournament-middle check.
        /// </summary>
        public static TournamentMultiplierDisplayState GetTournamentInfoDisplayState(UserReadGuard user, Quest quest, QuestState state)
        {
            var multiplierExistence = quest.TournamentAlliancePointsBonuses != null;

            var coeffExistence = GetAlliancePointsToBonusCoeffScale(quest, state) != null;
            var userMultiplierExist = GetTournamentPointsToBonusCoeff(quest) != null;

            var completion = state.Completions[0].Tournament;

            // Alliance-related handling applies when the quest has an alliance bonus list, has an
            // alliance scale that matches the alliance's member count, or is flagged for
            // alliances. Inside that branch the checks run in this order: no alliance, trial,
            // joined after the middle, then active member.
            if (multiplierExistence || coeffExistence || quest.TournamentForAlliances)
            {
                if (!user.Alliance.HasAlliance)
                {
                    return TournamentMultiplierDisplayState.NotInAlliance;                  
                }

                if (user.Alliance.UserIsTrial)
                {
                    return TournamentMultiplierDisplayState.TrialPeriod;
                }

                // The trial ended at or after the tournament's midpoint. Having both an alliance
                // scale and a bonus list loses both, having only the scale loses the reward, and
                // anything else, including a tournament that is only flagged for alliances, loses
                // the multiplier.
                if (!IsUserBeforeTournamentMiddle(user, completion))
                {
                    if (coeffExistence && multiplierExistence)
                    {
                        return TournamentMultiplierDisplayState.NoRewardAndMultiplier;
                    }

                    return coeffExistence
                               ? TournamentMultiplierDisplayState.NoReward
                               : TournamentMultiplierDisplayState.NoMultiplier;
                }

                // An active member is marked WithMultiplier when the bonus list exists and
                // WithReward when it doesn't. These are the two states that
                // GetTournamentAlliancePointsBonuses and GetTournamentMultiplier accept.
                return (multiplierExistence == false)
                           ? TournamentMultiplierDisplayState.IsActiveAllianceMemberWithReward
                           : TournamentMultiplierDisplayState.IsActiveAllianceMemberWithMultiplier;
            }
            else if (userMultiplierExist)
            {
                // The personal points-to-bonus scale is considered only when none of the alliance
                // conditions hold. A quest with neither kind of scale gives None.
                return TournamentMultiplierDisplayState.PersonalBonuses;
            }

            return TournamentMultiplierDisplayState.None;
        }

        #endregion

        #region TournamentRequirments

        /// <summary>
        /// Maps a requirement type to the label of its action button. PvP and ResourcesRobbed share
        /// one label, and PvE and both dynamic-mine types share another.
        /// </summary>
        public static string GetRequirmentButtonText(TournamentStatsType requirmentType)
        {
            string key = string.Empty;

            switch (requirmentType)
            {
                case TournamentStatsType.PvP:
                    key = "form-globalEvent-requirement-buttonName-destroyTroops";
                    break;
                case TournamentStatsType.PvE:
                    key = "form-globalEvent-requirement-buttonName-pve";
                    break;
                case TournamentStatsType.TroopsTrained:
                    key = "form-globalEvent-requirement-buttonName-troopsTrained";
                    break;
                case TournamentStatsType.ResourcesRobbed:
                    key = "form-globalEvent-requirement-buttonName-destroyTroops";
                    break;
                case TournamentStatsType.TowerTroopsKilled:
                    key = "form-globalEvent-requirement-buttonName-towerTroopsKilled";
                    break;
                case TournamentStatsType.TechnologiesFinished:
                    key = "form-globalEvent-requirement-buttonName-technologiesFinished";
                    break;
                case TournamentStatsType.BuildingsFinished:
                    key = "form-globalEvent-requirement-buttonName-buildingsFinished";
                    break;
                case TournamentStatsType.DynamicMinePvP:
                    key = "form-globalEvent-requirement-buttonName-pve";
                    break;
                case TournamentStatsType.DynamicMineResourcesCollected:
                    key = "form-globalEvent-requirement-buttonName-pve";
                    break;
                case TournamentStatsType.DragonMonsterKilled:
                    key = "form-globalEvent-requirement-buttonName-dragonMonsterKilled";
                    break;
                case TournamentStatsType.DragonAbilityFinished:
                    key = "form-globalEvent-requirement-buttonName-dragonAbilityFinished";
                    break;
                case TournamentStatsType.AllianceCityFlags:
                    key = "form-globalEvent-requirment-buttonName-allianceCityFlags";
                    break;
                case TournamentStatsType.UpgradeAllianceCity:
                    key = "form-globalEvent-requirment-buttonName-upgradeAllianceCity";
                    break;
                case TournamentStatsType.DowngradeEnemyAllianceCity:
                    key = "form-globalEvent-requirment-buttonName-downgradeEnemyAllianceCity";
                    break;
                case TournamentStatsType.AllianceCityToopsKilled:
                    key = "form-globalEvent-requirment-buttonName-allianceCityToopsKilled";
                    break;
            }

            // Types without a case, such as ExperienceGained, leave the key empty. They skip the
            // Localizer and return an empty string.
            return key != string.Empty ? Localizer.Instance.Localize(key) : string.Empty;
        }

        /// <summary>
        /// Maps a requirement type to its display name. Unlike the button labels, this covers
        /// ExperienceGained and gives each type its own key. Unlisted types still give an empty
        /// string.
        /// </summary>
        public static string GetRequirmentName(TournamentStatsType requirmentType)
        {
            string key = string.Empty;

            switch (requirmentType)
            {
                case TournamentStatsType.PvP:
                    key = "form-globalEvent-requirement-name-destroyTroops";
                    break;
                case TournamentStatsType.PvE:
                    key = "form-globalEvent-requirement-name-pve";
                    break;
                case TournamentStatsType.TroopsTrained:
                    key = "form-globalEvent-requirement-name-troopsTrained";
                    break;
                case TournamentStatsType.ResourcesRobbed:
                    key = "form-globalEvent-requirement-name-resourcesRobbed";
                    break;
                case TournamentStatsType.TowerTroopsKilled:
                    key = "form-globalEvent-requirement-name-towerTroopsKilled";
                    break;
                case TournamentStatsType.TechnologiesFinished:
                    key = "form-globalEvent-requirement-name-technologiesFinished";
                    break;
                case TournamentStatsType.BuildingsFinished:
                    key = "form-globalEvent-requirement-name-buildingsFinished";
                    break;
                case TournamentStatsType.ExperienceGained:
                    key = "form-globalEvent-requirement-name-getExperience";
                    break;
                case TournamentStatsType.DynamicMineResourcesCollected:
                    key = "form-globalEvent-requirement-name-dynamicMineResourcesCollected";
                    break;
                case TournamentStatsType.DynamicMinePvP:
                    key = "form-globalEvent-requirement-name-dynamicMinePvP";
                    break;
                case TournamentStatsType.DragonMonsterKilled:
                    key = "form-globalEvent-requirement-name-dragonMonsterKilled";
                    break;
                case TournamentStatsType.DragonAbilityFinished:
                    key = "form-globalEvent-requirement-name-dragonAbilityFinished";
                    break;
                case TournamentStatsType.AllianceCityFlags:
                    key = "form-globalEvent-requirment-name-allianceCityFlags";
                    break;
                case TournamentStatsType.UpgradeAllianceCity:
                    key = "form-globalEvent-requirment-name-upgradeAllianceCity";
                    break;
                case TournamentStatsType.DowngradeEnemyAllianceCity:
                    key = "form-globalEvent-requirment-name-downgradeEnemyAllianceCity";
                    break;
                case TournamentStatsType.AllianceCityToopsKilled:
                    key = "form-globalEvent-requirment-name-allianceCityToopsKilled";
                    break;
            }

            return key != string.Empty ? Localizer.Instance.Localize(key) : string.Empty;
        }

        /// <summary>
        /// Builds one requirement row per statistics weight, in the quest's weight order. It uses
        /// the first completion that has a Tournament record. It returns null when there are no
        /// completions, no such completion, no gathered points, or no weights.
        /// </summary>
        public static IEnumerable<TournamentRequirmentItemContext.Params> GetRequimentsParams(UserReadGuard user, QuestState state)
        {
            if (state.Completions == null)
                return null;

            var currCompletion = state.Completions.Find(c => c.Tournament != null);
            if (currCompletion == null || currCompletion.Tournament.GatheredUserPoints == null)
                return null;

            var quest = user.Quests[state.QuestId];
            if (quest.StatisticsWeights == null)
                return null;

            var list = new List<TournamentRequirmentItemContext.Params>();

            for (var i = 0; i < quest.StatisticsWeights.Count; i++)
            {
                var weight = quest.StatisticsWeights[i];

                // A weight with no gathered stat of its type shows 0 points. Otherwise its value
                // is floored before being narrowed to int.
                var statData = currCompletion.Tournament.GatheredUserPoints.Find(t => t.StatsType == weight.StatsType);

                var points = statData == null ? 0 : Math.Floor(statData.Value);

                // The flag marks the last weight's row, which is the only row that can show points
                // when alliance bonuses exist.
                var test = i == quest.StatisticsWeights.Count - 1;

                // GetUserPoints replaces the per-stat value with the alliance total when alliance
                // bonuses exist. Because && binds tighter than ||, this reads as (last && bonuses)
                // || ((several weights || rating-only) && no bonuses). With 3 weights and bonuses
                // only the third row shows points. With 1 weight, no bonuses and not rating-only,
                // no row shows points.
                var reqParams = new TournamentRequirmentItemContext.Params
                {
                    StatisticsType = weight.StatsType,
                    CollectedPoints = GetUserPoints(quest, currCompletion.Tournament, (int)points),
                    PointsVisibility = ((test && quest.TournamentAlliancePointsBonuses != null)) ||
                                       (quest.StatisticsWeights.Count > 1 || quest.IsRatingOnlyTournament)
                                       && quest.TournamentAlliancePointsBonuses == null
                };

                list.Add(reqParams);
            }

            return list;
        }
        #endregion

        #region Multiplier

        /// <summary>
        /// Returns a neutral 1 when the quest, the state or its completions are missing. Otherwise
        /// it classifies the user and uses the first completion's Tournament record.
        /// </summary>
        public static double GetTournamentMultiplier(UserReadGuard user, Quest quest, QuestState questState)
        {
            if (quest == null ||
                questState == null ||
                questState.Completions == null)
                return 1d;

            var state = GetTournamentInfoDisplayState(user, quest, questState);
            return GetTournamentMultiplier(quest, questState.Completions[0].Tournament, questState, state);
        }

        /// <summary>
        /// Returns the value of the last step of the applicable scale. The alliance member-count
        /// scale is checked first, then the personal scale. If neither exists, or the quest or
        /// state is missing, the result is 1.
        /// </summary>
        public static double GetMaxTournamentMultiplier(Quest quest, QuestState state)
        {
            if (state == null || quest == null)
                return 1;

            // The order here puts the alliance scale first. GetMultiplierAndCollectedPoints checks
            // the personal scale first, so a quest with both scales can show a maximum taken from
            // a different scale than the current multiplier.
            Scale<long, double> coeffItems = GetAlliancePointsToBonusCoeffScale(quest, state);

            if (coeffItems != null)
            {
                var lastItem = coeffItems.Items.Last();
                return lastItem.Value;
            }

            return quest.TournamentPointsToBonusCoeff != null
                && quest.TournamentPointsToBonusCoeff.Items.Count > 0
                ? quest.TournamentPointsToBonusCoeff.Items.Last().Value
                : 1;
        }

        /// <summary>
        /// Picks the alliance points-to-bonus scale whose member-count range contains the alliance
        /// size stored on the first completion. It returns null when there is no quest, no state,
        /// no alliance scales, no first tournament completion, no matching range, or a match with
        /// no items.
        /// </summary>
        public static Scale<long, double> GetAlliancePointsToBonusCoeffScale(Quest quest, QuestState state)
        {
            if (state == null ||
                quest == null ||
                quest.TournamentAlliancePointsToBonusCoeff == null)
                return null;

            if (state.Completions == null || state.Completions.Count == 0 || state.Completions[0].Tournament == null)
                return null;

            var allianceMembersCount = state.Completions[0].Tournament.AllianceMembersCount;

            // The first matching range wins. For example, with ranges 1..10 and 11..30, 15 members
            // picks the second range. A member count of 0 skips the minimum check, so the first
            // range with a non-negative maximum is picked.
            var allianceCoeff = quest.TournamentAlliancePointsToBonusCoeff.FirstOrDefault(s => (s.AllianceMembersCountMin <= allianceMembersCount || allianceMembersCount == 0L) && s.AllianceMembersCountMax >= allianceMembersCount);

            if (allianceCoeff == null || allianceCoeff.Items == null || allianceCoeff.Items.Count == 0)
                return null;

            return allianceCoeff;
        }

        /// <summary>
        /// Only the two active-alliance-member states and PersonalBonuses earn a multiplier. Every
        /// other state gives 1. The scale and the points counted against it come from
        /// GetMultiplierAndCollectedPoints.
        /// </summary>
        public static double GetTournamentMultiplier(Quest quest, QuestCompletionTournament completion, QuestState questState, TournamentMultiplierDisplayState state)
        {
            if (state != TournamentMultiplierDisplayState.IsActiveAllianceMemberWithMultiplier &&
                state != TournamentMultiplierDisplayState.IsActiveAllianceMemberWithReward &&
                state != TournamentMultiplierDisplayState.PersonalBonuses)
            {
                return 1;
            }

            Scale<long, double> multiplierScale;
            long collectedPoints;

            GetMultiplierAndCollectedPoints(quest, completion, questState, out multiplierScale, out collectedPoints);

            return GetPointsToBonusCoeff(multiplierScale, collectedPoints);
        }

        /// <summary>
        /// Unlike GetTournamentMultiplier, this skips the display-state gate and reads the
        /// coefficient straight from the scale and points. It returns null when the quest or the
        /// first tournament completion is missing, and 1 when neither scale applies.
        /// </summary>
        public static double? GetPointsToBonusCoeff(UserReadGuard user, QuestState questState)
        {
            var quest = user.Quests[questState.QuestId];
            if (quest == null || questState.Completions == null || questState.Completions[0].Tournament == null)
                return null;

            var completion = questState.Completions[0].Tournament;
            Scale<long, double> multiplierScale;
            long collectedPoints;

            GetMultiplierAndCollectedPoints(quest, completion, questState, out multiplierScale, out collectedPoints);

            return GetPointsToBonusCoeff(multiplierScale, collectedPoints );
        }

        /// <summary>
        /// Walks the steps in order and keeps the value of the last step whose key the points have
        /// reached. For the highest reached step to win, the items must be in ascending key order.
        /// Example: steps 100→1.2, 500→1.5 and 1000→2.0 with 650 points give 1.5, while 50 points
        /// leave the default of 1.
        /// </summary>
        public static double GetPointsToBonusCoeff(Scale<long, double> pointsToBonusCoeffList, long overalCollectedPoints)
        {
            if (pointsToBonusCoeffList == null || pointsToBonusCoeffList.Items == null)
            {
                return 1;
            }

            double result = 1;

            foreach (var item in pointsToBonusCoeffList.Items)
            {
                if (overalCollectedPoints >= item.Key)
                {
                    result = item.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// The personal scale, if present, is paired with the user's OverallPoints. Otherwise the
        /// alliance scale is paired with AllianceOverallPoints. If neither applies, or the quest or
        /// completion is null, the outputs stay null and 0, which GetPointsToBonusCoeff turns into
        /// 1.
        /// </summary>
        public static void GetMultiplierAndCollectedPoints(Quest quest, QuestCompletionTournament completion, QuestState state, out Scale<long, double> multilier, out long collectedPoints)
        {
            multilier = null;
            collectedPoints = 0;

            if (quest == null || completion == null)
            {
                return;
            }
  
            Scale<long, double> tournamentPointsMultiplierValue = GetTournamentPointsToBonusCoeff(quest);
            Scale<long, double> alliancePointsMultiplierValue = GetAlliancePointsToBonusCoeffScale(quest, state);

            if (tournamentPointsMultiplierValue != null)
            {
                multilier = tournamentPointsMultiplierValue;
                collectedPoints = completion.OverallPoints;
            }
            else if (alliancePointsMultiplierValue != null)
            {
                multilier = alliancePointsMultiplierValue;
                collectedPoints = completion.AllianceOverallPoints;
            }
        }

        /// <summary>
        /// A personal scale without items counts as absent, which makes it behave like a quest with
        /// no personal scale.
        /// </summary>
        private static Scale<long, double> GetTournamentPointsToBonusCoeff(Quest quest)
        {
            return quest == null || quest.TournamentPointsToBonusCoeff == null ||
                   quest.TournamentPointsToBonusCoeff.Items == null || quest.TournamentPointsToBonusCoeff.Items.Count == 0
                                      ? null
                                      : quest.TournamentPointsToBonusCoeff;
        }

        #endregion

        #region IGlobalEventContainer

        /// <summary>
        /// The visible tournaments are put into a list once, so that the total count, the completed
        /// count and the rows all come from the same snapshot. Each row carries both counts
        /// alongside its own state.
        /// </summary>
        public static IEnumerable<GlobalEventSelectorItemContext.Params> GetTournamentsList(UserReadGuard user)
        {
            var tournamentsToShow = GetTournamentsToShow(user).ToList();

            var completedTournamentsAmount = tournamentsToShow.Count(t=> t.StateId == QuestStateId.Completed);

            return tournamentsToShow.Select(t =>
                                            new GlobalEventSelectorItemContext.Params()
                                            {
                                                State = t,
                                                UsageType = GlobalEventSelectorItemContext.UsageType.ListItem,
                                                Amount = tournamentsToShow.Count,
                                                CompletedGlobalEventsCount = completedTournamentsAmount,
                                                EventType = GlobalEventsHelper.EventType.Tournament
                                            });
        }

        /// <summary>
        /// Passes a null teaser set straight through as null. Otherwise each teaser becomes a list
        /// row whose OnDurationFinish is the caller's action.
        /// </summary>
        public static IEnumerable<GlobalEventSelectorItemContext.Params> GetQuestTeasersList (UserReadGuard user, Action action)
        {
            var globalEventQuestTeasers = GlobalEventsHelper.GetGlobalEventQuestTeasers (user);
            if (globalEventQuestTeasers == null)
                return null;

            return globalEventQuestTeasers.Select (t => new GlobalEventSelectorItemContext.Params ()
            {
                Event = t,
                UsageType = GlobalEventSelectorItemContext.UsageType.ListItem,
                EventType = GlobalEventsHelper.EventType.QuestTeaser,
                OnDurationFinish = action
            });
        }


        /// <summary>
        /// A running quest shows the time-left text. A completed one shows the deadline-timeout
        /// button text.
        /// </summary>
        public static string GetTimeDeadlineText(bool isCompleated)
        {
            var key = !isCompleated
                          ? "forms-questsForm-questGroup-tempQuest-leftTimeToDeadline"
                          : "forms-questsForm-questItem-failedTemporaryQuest-buttonText-deadLineTimeOut";

            return Localizer.Instance.Localize (key);
        }

        /// <summary>
        /// Returns the time left until TimeDeadline, measured against the user's normalized time.
        /// It returns null when there is no deadline or the deadline has passed. A deadline exactly
        /// now gives TimeSpan.Zero, not null.
        /// </summary>
        public static TimeSpan? GetTournamentDeadlineTime(UserReadGuard user, QuestState questState)
        {
            if (questState == null || !questState.TimeDeadline.HasValue)
                return null;
            
            TimeSpan? deadline = questState.TimeDeadline - user.Normalization.Time;

            if (deadline.HasValue && deadline.Value < TimeSpan.Zero)
            {
                return null;
            }

            return deadline;
        }

        /// <summary>
        /// Formats the remaining time for display. The result is empty for completed tournaments,
        /// for missing or passed deadlines, and for exactly zero time left, because TotalSeconds
        /// must be positive.
        /// </summary>
        public static string GetTournamentDuration(UserReadGuard user, QuestState questState)
        {
            if (questState == null || questState.StateId == QuestStateId.Completed)
                return string.Empty;

            var deadline = GetTournamentDeadlineTime(user, questState);

            return deadline.HasValue && deadline.Value.TotalSeconds > 0
                       ? FormatHelper.GetDateTimeString(deadline.Value,
                                                        DateFormatModes.ThreeValues, false, false, false, true)
                       : string.Empty;
        }

        #endregion

        #region TournamentLeaderBoard

        /// <summary>
        /// Maps a stats type to an icon colour index. Types without a case, such as the dragon,
        /// dynamic-mine and alliance-city types, fall back to Green.
        /// </summary>
        public static int GetTournamentIconColorIndex(TournamentStatsType type)
        {
            switch (type)
            {
                case TournamentStatsType.PvP:
                    return (int)TournamentIconColor.Red;

                case TournamentStatsType.TroopsTrained:
                case TournamentStatsType.ResourcesRobbed:
                case TournamentStatsType.BuildingsFinished:
                case TournamentStatsType.TechnologiesFinished:
                    return (int)TournamentIconColor.Green;

                case TournamentStatsType.PvE:
                    return (int)TournamentIconColor.Blue;

                case TournamentStatsType.ExperienceGained:
                    return (int)TournamentIconColor.Turquoise;

                case TournamentStatsType.TowerTroopsKilled:
                    return (int)TournamentIconColor.Violet;

                default:
                    return (int)TournamentIconColor.Green;
            }
        }

        /// <summary>
        /// The numeric values are what GetTournamentIconColorIndex returns, so the order of the
        /// entries matters to whatever uses that index.
        /// </summary>
        private enum TournamentIconColor
        {
            Blue = 0,
            Green = 1,
            Red = 2,
            Violet = 3,
            Turquoise = 4
        }
        #endregion

        #region GetTournaments

        /// <summary>
        /// Lazily yields the tournaments to list, ordered by earliest deadline. Tournaments without
        /// a deadline are left out. The filtering reruns on every enumeration, which is why
        /// GetTournamentsList takes a list copy.
        /// </summary>
        public static IEnumerable<QuestState> GetTournamentsToShow (UserReadGuard user)
        {
            var quests =
                user.GlobalEvents.Tournaments.Where(t => t.TimeDeadline.HasValue).OrderBy(t => t.TimeDeadline);

            foreach (var state in quests)
            {
                // States without a tournament completion, or whose quest or weights can't be
                // resolved, are skipped instead of failing later in the row builders.
                if (state.Completions == null)
                    continue;

                var completion = state.Completions.Find(c => c.Tournament != null);
                if (completion == null)
                    continue;

                var quest = user.Quests[state.QuestId];
                if (quest == null ||
                    EnumerableUtility.IsNullOrEmpty(quest.StatisticsWeights))
                    continue;

                var isFlagTournament = quest.StatisticsWeights.Exists(
                    w => w.StatsType == TournamentStatsType.AllianceCityFlags);

                // A flag tournament is shown only to a full member of an alliance that is not
                // being deleted. Users with no alliance, trial members and members of an alliance
                // being deleted don't see it.
                if (isFlagTournament)
                {
                    if (!user.Alliance.HasAlliance || user.Alliance.UserIsTrial || user.Alliance.DeletionInProgress)
                        continue;
                }

                yield return state;
            }
        }

        /// <summary>
        /// Checks every stored tournament state, including those that GetTournamentsToShow hides.
        /// It is false when the global events or their tournament list are missing.
        /// </summary>
        public static bool CheckTournamentExistanceByPrototype(UserReadGuard user, int prototypeId)
        {
            if (user.GlobalEvents == null || user.GlobalEvents.Tournaments == null)
                return false;

            foreach (var state in user.GlobalEvents.Tournaments)
            {
                if (state.PrototypeId == prototypeId)
                    return true;
            }

            return false;
        }
        #endregion

        #region Rating

        /// <summary>
        /// Returns true only when the user's position is at or above 0 and below topUsersAmount and
        /// the user has more than zero points. Every false result also opens a red message box.
        /// With a top of 100, position 99 with 5 points is true. Position 100 shows the out-of-top
        /// text. Position -1 with points shows the not-participating text.
        /// </summary>
        public static bool CheckUserInRatingTop(QuestCompletionTournament completion, int topUsersAmount)
        {
            if (completion != null &&
                completion.UserRatingPosition < topUsersAmount)
            {
                // Zero points counts as out of the top, even when the stored position is inside
                // it.
                if (GetTotalCollectedUserPoints(completion.GatheredUserPoints) <= 0)
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userOutOfTop"), DialogResult.Ok, true, null, null, null, false, Navigation.ButtonColor.Red);
                    return false;
                }

                if (completion.UserRatingPosition >= 0)
                    return true;

                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userDoNotParticipateInBonusCollection"), DialogResult.Ok, true, null, null, null, false, Navigation.ButtonColor.Red);
                return false;
            }

            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userOutOfTop"), DialogResult.Ok, true, null, null, null, false, Navigation.ButtonColor.Red);
            return false;
        }

        /// <summary>
        /// Same checks and messages as CheckUserInRatingTop, but against SuperLeagueRatingPosition.
        /// </summary>
        public static bool CheckUserInSuperRatingTop(QuestCompletionTournament completion, int topUsersAmount)
        {
            if (completion != null &&
                completion.SuperLeagueRatingPosition < topUsersAmount)
            {
                if (GetTotalCollectedUserPoints(completion.GatheredUserPoints) <= 0)
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userOutOfTop"), DialogResult.Ok, true, null, null, null, false, Navigation.ButtonColor.Red);
                    return false;
                }

                if (completion.SuperLeagueRatingPosition >= 0)
                    return true;

                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userDoNotParticipateInBonusCollection"), DialogResult.Ok, true, null, null, null, false, Navigation.ButtonColor.Red);
                return false;
            }

            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-GlobalMission-ratingsTab-userOutOfTop"), DialogResult.Ok, true, null, null, null, false, Navigation.ButtonColor.Red);
            return false;
        }

        /// <summary>
        /// The alliance version of the check uses AllianceRatingPosition and AllianceOverallPoints,
        /// and its message boxes use the alliance-specific keys.
        /// </summary>
        public static bool CheckLeagueInRatingTop(QuestCompletionTournament completion, int topLeaguesAmount)
        {
            if (completion != null &&
                    completion.AllianceRatingPosition < topLeaguesAmount)
            {
                if (completion.AllianceOverallPoints <= 0)
                {
                    AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-tournamentForm-allianceRatingsTab-leagueOutOfTop"), DialogResult.Ok, true, null, null, null, false, Navigation.ButtonColor.Red);
                    return false;
                }

                if (completion.AllianceRatingPosition >= 0)
                    return true;

                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-tournamentForm-allianceRatingsTab-allianceDoNotParticipateInBonusCollection"), DialogResult.Ok, true, null, null, null, false, Navigation.ButtonColor.Red);
                return false;
            }

            AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-tournamentForm-allianceRatingsTab-leagueOutOfTop"), DialogResult.Ok, true, null, null, null, false, Navigation.ButtonColor.Red);
            return false;
        }

        /// <summary>
        /// Uses the first prize from the list that BonusScale.GetNext returns for the position. It
        /// is null when the scale is missing or empty, when nothing is returned, or when that prize
        /// is empty.
        /// </summary>
        public static UserPrize GetTournamentRatingPrize(BonusScale leagueBonuses, int ratingPosition)
        {
            if (leagueBonuses == null || leagueBonuses.Items.Count == 0)
                return null;

            var list = leagueBonuses.GetNext(ratingPosition);

            if (list == null || list.Count == 0)
                return null;

            var bonus = list[0];
            return bonus.IsEmpty() ? null : bonus;
        }

        /// <summary>
        /// Sorts the entries by points from highest to lowest, drops any with zero or fewer points,
        /// and numbers the rest from 1, attaching the prize for each place. For example, points 50,
        /// 0 and 80 become 80 in place 1 and 50 in place 2. OrderByDescending is stable, so tied
        /// entries keep their input order.
        /// </summary>
        public static IEnumerable<RatingItemParameters> GetTournamentRatingList(RatingTop ratingTop, BonusScale leagueBonuses)
        {
            var result = new List<RatingItemParameters>();

            if (ratingTop == null || ratingTop.Items == null)
                return result;

            var pos = 0;

            foreach (var entry in ratingTop.Items.OrderByDescending(r => r.Points).Where((value, index) => value.Points > 0))
            {
                UserPrize ratingBonus = GetTournamentRatingPrize(leagueBonuses, pos + 1);

                var itemParams = new RatingItemParameters
                {
                    Item = entry,
                    Place = pos + 1,
                    QuestBonuses = ratingBonus,
                    Period = RatingPeriod.ThisWeek
                };

                result.Add (itemParams);
                pos++;
            }

            return result;
        }

        /// <summary>
        /// One row for each rating item of a member of the user's alliance, in rating order; with
        /// findMe only the user's own row.
        /// </summary>
        public static IEnumerable<AllianceMissionRatingItemContext.Params> GetAllianceMembersRatingList(UserReadGuard user, RatingTop ratingsTop, bool findMe)
        {
            foreach (var item in ratingsTop.Items)
            {
                var member = user.Alliance.Membership.GetMember(item.EntityId);
                var isYou = item.EntityId == user.Id;
                // Because && binds tighter than ||, this means member == null || (findMe &&
                // !isYou). An entry that doesn't resolve to a member of the user's alliance is
                // dropped in both modes, and in findMe mode every other member is dropped as well.
                if (member == null || findMe && !isYou)
                    continue;

                // The rank comes from the alliance membership record, while the points come from
                // the rating entry.
                yield return new AllianceMissionRatingItemContext.Params
                {
                    UserId = item.EntityId,
                    Points = item.Points,
                    Rank = member.RankId,
                    IsYou = isYou
                };
            }
        }

        /// <summary>
        /// Yields alliance rating rows in the order given, with no sorting here, for entries with
        /// positive points. The optional own-alliance and name filters are applied after numbering,
        /// so a row keeps its true place when prizes are looked up. Place is not set on these rows.
        /// </summary>
        public static IEnumerable<IRatingItemParameter> GetTournamentAllianceRatingList (UserReadGuard user, List<RatingItem> ratingItems, BonusScale leagueBonuses, string searchText, bool showOwnAlliance)
        {
            if (ratingItems == null)
                yield break;
            
            var pos = 0;

            foreach (var entry in ratingItems.Where((value, index) => value.Points > 0))
            {
                // The counter advances before filtering. For example, if the user's alliance is
                // the third positive entry, it still gets the third-place prize when it is the
                // only row shown.
                pos++;

                if (showOwnAlliance && entry.EntityId != user.Alliance.Id)
                    continue;

                var allianceNote = AppModel.AllianceNotes[entry.EntityId];
                // Alliances without a note are skipped. The search uses string.Contains, which is
                // ordinal and case-sensitive, on the alliance name.
                if (allianceNote == null || !string.IsNullOrEmpty(searchText) && !allianceNote.Name.Contains(searchText))
                    continue;

                var ratingBonus = GetTournamentRatingPrize (leagueBonuses, pos);

                var itemParams = new RatingItemParameters
                {
                    Item = entry,
                    QuestBonuses = ratingBonus,
                };

                yield return itemParams;
            }
        }

        #region AllianceMembersRatingSorting

        /// <summary>
        /// Returns a comparer for sorting alliance member rows. Rank and name sort in ascending
        /// order, using ordinal comparison for names. Level and points sort in descending order,
        /// because the arguments are swapped. Any other sort type throws ArgumentException.
        /// </summary>
        public static Comparison<AllianceMissionRatingItemContext> GetComparerAllianceRatingMembers(TournamentAllianceMembersRatingContext.SortType sortType)
        {
            switch (sortType)
            {
                case TournamentAllianceMembersRatingContext.SortType.Rank:
                    return (context, itemContext) => context.Rank.CompareTo(itemContext.Rank);

                case TournamentAllianceMembersRatingContext.SortType.Name:
                    return (context, itemContext) => string.CompareOrdinal((string) context.Name, (string) itemContext.Name);

                case TournamentAllianceMembersRatingContext.SortType.Level:
                    return (context, itemContext) => itemContext.Level.CompareTo(context.Level);

                case TournamentAllianceMembersRatingContext.SortType.Points:
                    return (context, itemContext) => itemContext.TotalPoints.CompareTo(context.TotalPoints);

                default:
                    throw new ArgumentException("Wrong sorting format!");
            }
        }
        #endregion
        #endregion

        #region LeaderBoard
        /// <summary>
        /// Shows the zero-based rating position as a one-based place. For example, position 4
        /// becomes "5". Zero or fewer points shows "0". The string uses the invariant culture, and
        /// completion must not be null.
        /// </summary>
        public static string GetUserPlaceInRatingString(QuestCompletionTournament completion, bool isSuperRating)
        {
            var pointsCount = GetTotalCollectedUserPoints(completion.GatheredUserPoints);
            var place = !isSuperRating ? completion.UserRatingPosition : completion.SuperLeagueRatingPosition;
            return (pointsCount <= 0 ? 0 : place + 1).ToString(CultureInfo.InvariantCulture);
        }

        public static string GetLeaguePlaceInRatingString(QuestCompletionTournament completion)
        {
            // Same rule for the alliance: AllianceRatingPosition plus one, or "0" when the
            // alliance has no positive points.
            return (completion.AllianceOverallPoints <= 0 ? 0 : completion.AllianceRatingPosition + 1).ToString(CultureInfo.InvariantCulture);
        }
        #endregion

        #region RatingInfo

        // it assasumes that the last item of scale contain the biggest value of users amount included in top
        public static int GetLeagueTopUsersAmount(List<BonusScale> leaguesRatingsBonuses, int leagueId)
        {
            // leagueId is one-based, so league 1 reads index 0. IDs of zero or below, IDs past the
            // end and a null list all give 0.
            var index = leagueId - 1;
            if (leaguesRatingsBonuses == null ||
                leaguesRatingsBonuses.Count <= index ||
                index < 0)
                return 0;

            // The scale must have at least one item, because the last key is read directly and
            // narrowed to int.
            var keys = leaguesRatingsBonuses[index].Items.Keys;
            return (int)keys[keys.Count - 1];
        }

        // it assasumes that the last item of scale contain the biggest value of users amount included in top
        public static int GetGroupTopUsersAmount(List<TournamentUserGroup> tournamentGroupRatingBonuses, int groupId)
        {
            // Group IDs are one-based like league IDs. A null or empty list or an out-of-range ID
            // gives 0. The chosen group's bonus scale must not be empty.
            var index = groupId - 1;
            if (EnumerableUtility.IsNullOrEmpty(tournamentGroupRatingBonuses) ||
                index < 0 ||
                index >= tournamentGroupRatingBonuses.Count)
                    return 0;

            var bonusScale = tournamentGroupRatingBonuses[index];
            var keys = bonusScale.Bonuses.Items.Keys;
            return (int)keys[keys.Count - 1];
        }

        /// <summary>
        /// A null scale gives 0. Otherwise the last key is narrowed to int and must exist.
        /// </summary>
        public static int GetSuperLeagueTopUsersAmount(BonusScale tournamentGroupRatingBonuse)
        {
            if (tournamentGroupRatingBonuse == null)
                return 0;

            var keys = tournamentGroupRatingBonuse.Items.Keys;
            return (int)keys[keys.Count - 1];
        }
        #endregion

        #region PvpTournament

        /// <summary>
        /// True when the user's expected trial-finish date is earlier than the tournament's
        /// midpoint. With no expected date, DateTime.MinValue is used, so any later midpoint counts
        /// as before the middle.
        /// </summary>
        public static bool IsUserBeforeTournamentMiddle(UserReadGuard user, QuestCompletionTournament completion)
        {
            DateTime start = completion.TournamentStartDate;
            DateTime end = completion.TournamentEndDate;

            // The midpoint is the start plus half the duration in milliseconds. For example, a
            // start at day 1 00:00 and an end at day 8 00:00 give day 4 12:00, so a trial ending
            // on day 5 is not before the middle.
            DateTime middleOfTournament = start.AddMilliseconds(((end - start).TotalMilliseconds) / 2);

            return middleOfTournament > user.Alliance.UserTrialFinishExpectedDate.GetValueOrDefault(DateTime.MinValue);
        }

        /// <summary>
        /// Builds one progress marker per checkpoint, ordered by points key. Each marker carries
        /// its coefficient, its key, whether the current points have reached it, and a first,
        /// middle or last position. A null input gives null.
        /// </summary>
        public static IEnumerable<TournamentProgressItemContext.Params> GetProgressItemParamsList(SortedList<long, double> checkpointsValues, long currentPointsValue)
        {
            if (checkpointsValues == null)
            {
                return null;
            }

            // The input is copied and given a base checkpoint of 0 points with coefficient 1, so
            // the bar starts at zero. The input must not already contain key 0, because the
            // initializer's Add would throw on a duplicate key.
            var checkpoints = new SortedList<long, double>(checkpointsValues) { { 0, 1 } };

            var list = new List<TournamentProgressItemContext.Params>();

            var itemsCount = checkpoints.Count;
            for (var i = 0; i < itemsCount; i++)
            {
                // A checkpoint counts as reached when the points are at or above its key. For
                // example, checkpoints 100 and 500 with 300 points give 0 Reached (First), 100
                // Reached (Middle) and 500 Unreached (Last).
                var state = currentPointsValue < checkpoints.Keys[i]
                                ? ProgressItemState.Unreached
                                : ProgressItemState.Reached;

                var positionType = ProgressItemPositionType.Middle;
                if (i == 0)
                {
                    positionType = ProgressItemPositionType.First;
                }
                else if (i == itemsCount - 1)
                {
                    positionType = ProgressItemPositionType.Last;
                }

                list.Add(new TournamentProgressItemContext.Params
                    {
                        RangeValue = checkpoints.Values[i],
                        PointsValue = checkpoints.Keys[i],
                        State = state,
                        PositionType = positionType
                    });
            }

            return list;
        }
        #endregion

        #region FlagsTournament

        /// <summary>
        /// Yields at most one row: the alliance that currently holds the user's own flag for this
        /// tournament prototype. If no location is recorded, that is the user's alliance. It yields
        /// nothing when the state or its tournament completion is missing.
        /// </summary>
        public static IEnumerable<AllianceFlagsItemContext.Params> GetCurrentAllianceFlagLocation(UserReadGuard user, QuestState questState)
        {
            if (questState == null)
                yield break;

            var completion = user.Quests.GetCompletionByTournament(questState);
            if (completion == null)
                yield break;

            var allianceId = user.Alliance.Id;

            if (user.Alliance.City.TournamentFlagsLocations != null)
            {
                var flagLocation = user.Alliance.City.TournamentFlagsLocations.FirstOrDefault(l => l.TournamentId == questState.PrototypeId);
                if (flagLocation != null)
                {
                    // A recorded flag location replaces the user's own alliance, so the row shows
                    // the alliance holding the flag.
                    allianceId = flagLocation.CurrentLocationAllianceId;
                }
            }
            
            LocationNote allianceCity = null;
            var note = AppModel.AllianceNotes[allianceId];            
            if (note != null && note.AllianceCityId.HasValue)
            {
                // The sign of AllianceCityId is dropped before the location lookup. The row is
                // still yielded when the note or city is missing, with those fields left null.
                allianceCity = AppModel.LocationNotes[Math.Abs(note.AllianceCityId.Value)];
            }

            yield return GetAllianceFlagsItemParams(note, allianceCity, questState.PrototypeId, completion.AllianceLeague, true);
        }

        /// <summary>
        /// Every row built here has IsOwnFlag set, and it is the only builder in this class that
        /// sets it.
        /// </summary>
        public static AllianceFlagsItemContext.Params GetAllianceFlagsItemParams(AllianceNote allianceNote, LocationNote allianceCity, int tournamentId, int? leagueId, bool isFirstInList = false)
        {
            return new AllianceFlagsItemContext.Params
            {
                AllianceNote = allianceNote,
                AllianceCity = allianceCity,
                IsFistInList = isFirstInList,
                IsOwnFlag = true,
                TournamentId = tournamentId,
                LeagueId = leagueId,
            };
        }

        /// <summary>
        /// Adds the city ID of each rated alliance that has a note and a city, skipping IDs already
        /// present, so existing order is kept. It changes and returns the list passed in, creates a
        /// new list when given null, and returns the input unchanged when there are no rating
        /// items.
        /// </summary>
        public static List<long> UpdateAllianceCityidList(IEnumerable<RatingItem> ratingItems, List<long> currentAllianceCitiesIdList)
        {
            if (ratingItems == null)
                return currentAllianceCitiesIdList;

            if (currentAllianceCitiesIdList == null)
                currentAllianceCitiesIdList = new List<long>();

            foreach (var item in ratingItems)
            {
                var note = AppModel.AllianceNotes[item.EntityId];
                if (note == null || !note.AllianceCityId.HasValue)
                    continue;

                if (!currentAllianceCitiesIdList.Contains(note.AllianceCityId.Value))
                {
                    currentAllianceCitiesIdList.Add(note.AllianceCityId.Value);
                }
            }

            return currentAllianceCitiesIdList;
        }       

        /// <summary>
        /// Formats the time left until the cooloff ends, measured against server UTC time. The
        /// result is empty when there is no time or the time has passed. Exactly zero remaining is
        /// still formatted.
        /// </summary>
        public static string GetCooloffExpirationText(DateTime? time)
        {
            if (!time.HasValue)
                return string.Empty;

            var diff = time.Value - AppModel.ServerTime.UtcNow;

            return diff >= TimeSpan.Zero
                       ? FormatHelper.GetDateTimeString(diff, DateFormatModes.Full, false, false, false, false) : string.Empty;
        }

        /// <summary>
        /// Lazily yields flag rows for this tournament, sorted by points from highest to lowest.
        /// Other alliances' flags are always included, and the own alliance's flags only with
        /// includeOwnFlag. If the unique weight categories can't be read, nothing is yielded.
        /// </summary>
        public static IEnumerable<AllianceFlagsItemContext.Params> GetCapturedFlagsParams(UserReadGuard user,IEnumerable<AllianceCityFlag> flags, int prototypeId, int? leagueId, bool includeOwnFlag = false)
        {
            if (flags == null)
            {
                yield break;
            }

            var tournamentFlags = flags.Where(f => f.TournamentId == prototypeId && (includeOwnFlag || f.OwnerAllianceId != user.Alliance.Id))                                
                                       .OrderByDescending(flag => flag.Points).ToList();

            List<int> uniqueFlagWeightCategories = user.Alliance.Tactics.GetUniqueAllianceFlagWeights();

            if (uniqueFlagWeightCategories == null)
                yield break;

            // When only foreign flags are requested and none exist, a single empty placeholder row
            // is yielded instead of an empty sequence.
            if (!includeOwnFlag && tournamentFlags.Count == 0)
            {
                yield return new AllianceFlagsItemContext.Params
                {
                    IsFistInList = true,
                    IsEmpty = true,

                };

                yield break;
            }

            // This counter only marks the first yielded row. It works the same as checking that
            // the index is 0.
            var isFirstInList = 0;

            for (int index = 0; index < tournamentFlags.Count; index++)
            {
                LocationNote allianceCity = null;
                var flagItem = tournamentFlags[index];

                var note = AppModel.AllianceNotes[flagItem.OwnerAllianceId];

                if (note != null && note.AllianceCityId.HasValue)
                {
                    allianceCity = AppModel.LocationNotes[Math.Abs(note.AllianceCityId.Value)];
                }

                var isFirst = isFirstInList == 0;
                isFirstInList++;

                yield return new AllianceFlagsItemContext.Params
                {
                    AllianceCity = allianceCity,
                    AllianceNote = note,
                    IsFistInList = isFirst,
                    TournamentId = prototypeId,
                    Points = (int)flagItem.Points,
                    LeagueId = leagueId,
                };
            }
        }

        /// <summary>
        /// Decides which warning, if any, to show before acting on an alliance city. The result is
        /// NoText when there is no note, the flag feature is off, there is no running flag
        /// tournament, the city has no info, or the city is the user's own. The remaining checks go
        /// in order: cooloff, not in the tournament, then edited with no flags left.
        /// </summary>
        public static TournamentTextAlert SaveStateTextAlert(UserReadGuard user, LocationNote note, out string alertText)
        {
            alertText = string.Empty;

            if (note == null || !AppModel.Settings.Features.AllianceCityFlag.Enabled)
                return TournamentTextAlert.NoText;

            var tournament = user.GlobalEvents.GetFirstTournament(TournamentStatsType.AllianceCityFlags, true);
            if (tournament == null || tournament.StateId == QuestStateId.Completed)
                return TournamentTextAlert.NoText;
                       
            var cityData = note.CityInfo;
            if (cityData == null || 
                note.Id == user.Alliance.City.Id)
                return TournamentTextAlert.NoText;

            if (user.Alliance.Tactics.GetCooloffExpiration(note).HasValue)
            {
                alertText = Localizer.Instance.Localize("popups-globalMapAllianceCityMenuPopup-protectionAction");
                return TournamentTextAlert.Cooloff;
            }

            if (!user.Alliance.Tactics.IsAllianceCityInTournament(note))
            {
                alertText = Localizer.Instance.Localize("popups-globalMapAllianceCityMenuPopup-reconquestFlag");
                // A city that isn't taking part in the tournament yields the InTournament value,
                // paired with the reconquest text.
                return TournamentTextAlert.InTournament;
            }
            
            // The no-flag warning needs both conditions: the city was edited in this tournament
            // and its flag list is now null or empty.
            if (note.CityInfo.CheckIsEditedInTournament(note.Id, tournament.PrototypeId))
            {
                if (note.CityInfo.TournamentFlags == null ||
                    note.CityInfo.TournamentFlags.Count <= 0)
                {
                    alertText = Localizer.Instance.Localize("popups-globalMapAllianceCityMenuPopup-noFlag");
                    return TournamentTextAlert.NoFlag;
                }
            }

            return TournamentTextAlert.NoText;
        }

        /// <summary>
        /// Checks an alliance-city action before running the callback. A dissolving alliance only
        /// gets a message. A cooloff opens the cooloff popup. Any other warning asks for
        /// confirmation on attacks and is ignored for other actions. The callback never runs in the
        /// dissolve or cooloff cases.
        /// </summary>
        public static void ValidateAllianceCityActions(long allianceCityId, long allianceId, Action callback, bool isAttack)
        {
            if (AllianceCityHelper.IsAllianceDissolve(allianceId))
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("globalMap-allianceCity-dissolution-actionAlert"), DialogResult.Ok, true, null, null, null, false, Navigation.ButtonColor.Red);
                return;
            }
            
            LocationNote allianceCity = AppModel.LocationNotes[allianceCityId];

            var key = string.Empty;

            TournamentTextAlert stateSave;

            // The user guard is kept only while the alert is worked out, and it is released before
            // any dialog, popup or callback runs.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                stateSave = SaveStateTextAlert(user, allianceCity, out key);
            }

            // With no warning the callback runs right away, without a dialog.
            if (stateSave == TournamentTextAlert.NoText)
            {
                callback();
                return;
            }

            // key already holds localized alert text at this point. The attack question is
            // appended, and the combined text is used only by the attack confirmation.
            key = string.Format("{0} {1}", key, Localizer.Instance.Localize("popups-alertPopup-questionAttack"));

            if (stateSave == TournamentTextAlert.Cooloff)
            {
                AppViewModel.Popups.Open(PopupType.CooloffAlertPopup, allianceCity);
                return;
            }

            // For a non-attack action, the InTournament and NoFlag warnings don't block anything,
            // and the callback runs without a prompt.
            if (isAttack)
            {
                ConfirmationAttack(key, callback);
            }
            else
            {
                callback();
            }        
        }

        /// <summary>
        /// The callback runs only when the user picks Yes. No does nothing.
        /// </summary>
        private static void ConfirmationAttack(string key, Action callback)
        {
             AppViewModel.Dialogs.OpenMessageBox(key, DialogResult.Yes | DialogResult.No, true,
                    result => { if (result == DialogResult.Yes) { callback();}}, null, null, false,
                    Navigation.ButtonColor.Red);
        }

        /// <summary>
        /// Counts a city's flags for one tournament, keyed by the position of each flag's point
        /// value in the alliance's unique weight list. The user's own city is read from the
        /// alliance's city data, and other cities from their note. A point value not in the list is
        /// counted under -1. A null note gives null.
        /// </summary>
        private static Dictionary<int, int> GetCapturedLeagueFlagsAmount(UserReadGuard user, LocationNote locationNote, int tournamentId, int ownFlagCategory)
        {
            if (locationNote == null)
                return null;

            var uniqueFlagWeightCategories = user.Alliance.Tactics.GetUniqueAllianceFlagWeights();

            var processData = new Dictionary<int, int>();

            var isSelfCity = locationNote.Id == user.Alliance.City.Id;

            var tournamentFlags = isSelfCity ? user.Alliance.City.TournamentFlags : locationNote.CityInfo.TournamentFlags;

            if (tournamentFlags != null)
            {
                tournamentFlags =
                    tournamentFlags.Where(f => f.TournamentId == tournamentId).ToList();

                for (var index = 0; index < tournamentFlags.Count; index++)
                {
                    var flagItem = tournamentFlags[index];

                    var currValue = (int)flagItem.Points;
                    var categoryIndex = uniqueFlagWeightCategories.IndexOf(currValue);

                    if (processData.ContainsKey(categoryIndex))
                    {
                        processData[categoryIndex] += 1;
                    }
                    else
                    {
                        processData.Add(categoryIndex, 1);
                    }
                }
            }

            // For the user's own city, or a city already edited in this tournament, only the
            // stored flags are counted. Any other city also gets one flag counted under
            // ownFlagCategory.
            if (isSelfCity || locationNote.CityInfo.CheckIsEditedInTournament(locationNote.Id, tournamentId))
            {
                return processData;
            }

            // Example: flag points 10, 10 and 30 with unique weights 10, 20 and 30 give {0:2,
            // 2:1}. For an unedited foreign city with ownFlagCategory 1, the result becomes {0:2,
            // 2:1, 1:1}.
            if (processData.ContainsKey(ownFlagCategory))
            {
                processData[ownFlagCategory] += 1;
            }
            else
            {
                processData.Add(ownFlagCategory, 1);
            }

            return processData;
        }

        /// <summary>
        /// Only the first weight's type is read, so the quest must exist and have at least one
        /// weight. Because &amp;&amp; binds tighter than ||, a flags-type tournament is always
        /// marked. Other types need the alliance flag, no alliance member-count scale, and one of
        /// the listed types.
        /// </summary>
        public static bool GetAllianceTournamentMarker(UserReadGuard user, int questId)
        {
            var quest = user.Quests[questId];

            var questType = quest.StatisticsWeights[0].StatsType;

            return quest.TournamentForAlliances && quest.TournamentAlliancePointsToBonusCoeff == null &&
                            (questType == TournamentStatsType.PvP 
                            || questType == TournamentStatsType.PvE 
                            || questType == TournamentStatsType.TowerTroopsKilled
                            || questType == TournamentStatsType.AllianceCityToopsKilled
                            || questType == TournamentStatsType.DowngradeEnemyAllianceCity
                            || questType == TournamentStatsType.UpgradeAllianceCity)
                   || questType == TournamentStatsType.AllianceCityFlags;
        }

        /// <summary>
        /// Works out the user's own flag category and points weight for the league through the
        /// alliance tactics, then uses the overload below.
        /// </summary>
        public static IEnumerable<FlagPointsWeightItemContext.Params> GetCapturedFlagsPointsParams(UserReadGuard user, LocationNote city, int prototypeId, int leagueId)
        {
            int ownFlagCategory = user.Alliance.Tactics.GetFlagCategoryByLeagueId(leagueId);
            int ownFlagPountsWeight = user.Alliance.Tactics.GetFlagPointsWeightByLeagueId(leagueId);

            return GetCapturedFlagsPointsParams(user, city, prototypeId, ownFlagCategory, ownFlagPountsWeight);
        }

        /// <summary>
        /// Yields one row per flag category with its count, in descending category order, so a -1
        /// category for unknown weights comes last. Nothing is yielded for a city without info or
        /// when counting returns null.
        /// </summary>
        public static IEnumerable<FlagPointsWeightItemContext.Params> GetCapturedFlagsPointsParams(UserReadGuard user, LocationNote city, int prototypeId, int ownFlagCategory, int ownFlagPountsWeight)
        {
            if (city == null || city.CityInfo == null)
                yield break;

            var capturedLeaguesFlags = GetCapturedLeagueFlagsAmount(user, city, prototypeId, ownFlagCategory);

            if (capturedLeaguesFlags == null)
                yield break;

            var sortedFlagsCategories = capturedLeaguesFlags.Keys.OrderByDescending(k => k);
            foreach (var category in sortedFlagsCategories)
            {
                yield return new FlagPointsWeightItemContext.Params { FlagWeightCategoryId = category, Value = capturedLeaguesFlags[category] };
            }
        }

        /// <summary>
        /// Unlike GetAllianceTournamentMarker, this checks every weight, so a flags weight in any
        /// position counts. A missing quest or missing weights give false.
        /// </summary>
        public static bool IsAllianceFlagTournament(Quest quest)
        {
            if (quest == null || quest.StatisticsWeights == null)
                return false;

            return quest.StatisticsWeights.FirstOrDefault(s => s.StatsType == TournamentStatsType.AllianceCityFlags) != null;
        }

        /// <summary>
        /// Only an alliance whose overall tag is KeptOwnFlag gets the configured buff count for
        /// keeping its own flag. A null completion or any other tag gives 0.
        /// </summary>
        public static int GetAdditionaBuff(QuestCompletionTournament completion)
        {
            if (completion == null)
                return 0;

            return completion.AllianceOverallTagType == AllianceOverallTagType.KeptOwnFlag
                ? AppModel.Settings.Features.AllianceCityFlag.KeepingOwnFlagBonuses.BuffsCount
                : 0; 
        }

        #endregion
    }
}
