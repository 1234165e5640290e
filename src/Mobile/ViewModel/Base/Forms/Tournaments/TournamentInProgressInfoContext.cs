/*
 * View state for a tournament that is still running: it fills the requirement list, the progress,
 * the reward and a general info line from the quest state. Set checks that the state's first
 * completion carries tournament data and that the quest exists. The general text switches to an
 * alliance placeholder when alliance bonuses apply but the player's alliance points are below the
 * required amount.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
    public class TournamentInProgressInfoContext : SimpleContext, ISettableContext2<QuestState>
    {
        public readonly ContextList<TournamentRequirmentItemContext> RequirmentsList = new ContextList<TournamentRequirmentItemContext>();
        public readonly TournamentProgressContext Progress = new TournamentProgressContext();
        public readonly VariableContext<TournamentRewardContextBase> Reward = new VariableContext<TournamentRewardContextBase>(null);

        public readonly BoolProperty BonusScaleCoeffExistance = new BoolProperty();
        public readonly StringProperty GeneralInfoText = new StringProperty();

        public TournamentInProgressInfoContext()
        {
        }

        /// <summary>
        /// Returns without changing anything when there are no completions, when the first
        /// completion has no tournament data or when the quest is unknown; only the first
        /// completion is checked.
        /// </summary>
        public void Set(UserReadGuard user, QuestState questState)
        {
            if (questState == null ||
                questState.Completions == null ||
                questState.Completions[0].Tournament == null)
            {
                return;
            }

            Quest quest = user.Quests[questState.QuestId];

            if (quest == null)
            {
                return;
            }

            // The reward is set first; the requirements, progress and text that follow come from
            // the same state.
            SetReward(user, questState);
            RequirmentsList.Set(TournamentHelper.GetRequimentsParams(user, questState));
            Progress.Set(user, questState);
            GeneralInfoText.Set(GetGeneralTextInfo(user, quest, questState));
        }

        /// <summary>
        /// Returns an empty string when the quest has no statistic weights.
        /// </summary>
        private static string GetGeneralTextInfo(UserReadGuard user, Quest quest, QuestState questState)
        {
            if (quest == null || quest.StatisticsWeights.Count == 0 || questState == null)
            {
                return string.Empty;
            }

            QuestCompletionTournament completion = questState.Completions[0].Tournament;

            List<BonusScale> allianceBonusScale = TournamentHelper.GetTournamentAlliancePointsBonuses(user, quest, questState);
            // The requirement counts only when alliance bonuses exist.
            int allianceRequiredPoints = allianceBonusScale == null ? 0 : quest.UserRequiredPoints;
            // Example: with alliance bonuses, UserRequiredPoints 200 and AllianceUserPoints 150,
            // the text is the placeholder filled with 200; with 250 points it is the plain general
            // text.
            bool showAllianceRequiredTextInfo = allianceBonusScale != null && completion.AllianceUserPoints < allianceRequiredPoints;

            return showAllianceRequiredTextInfo
                ? Localizer.Instance.Localize("form-tournament-generalInfo-allianceReward-placeholder", allianceRequiredPoints)
                : Localizer.Instance.Localize("form-tournament-generalInfo");
        }

        /// <summary>
        /// Builds a new reward context on every call and replaces the previous one.
        /// </summary>
        protected virtual void SetReward(UserReadGuard user, QuestState questState)
        {
            var rewardContext = new TournamentRewardContext();
            rewardContext.Set(user, questState);

            Reward.SetValue(rewardContext);
        }
    }
}
