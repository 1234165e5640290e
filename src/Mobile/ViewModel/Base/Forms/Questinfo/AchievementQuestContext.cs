/*
 * Shows quest info for achievement quests, which may be tied to a battle. Each refresh runs the
 * shared refresh and returns to the previous form once the quest is no longer open. Otherwise it
 * classifies the battle outcome, which drives the status id, the reward button text and, for
 * completed quests, the description. The remaining robbery count is shown for battle quests whose
 * order is not intelligence.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Questinfo
{
    public class AchievementQuestContext : QuestBaseContext
    {
        /// <summary>
        /// The numeric value goes to StatusId: True is 0, False is 1 and NonBattle is 2.
        /// </summary>
        private enum BattleQuestResultType
        {
            True,
            False,
            NonBattle
        }

        public readonly StringProperty AvailableRobbery = new StringProperty();
        public readonly IntProperty StatusId = new IntProperty();
        public readonly StringProperty RewardText = new StringProperty();

        public AchievementQuestContext(UserRef<QuestState> state) : base(state) { }

        protected override void Refresh(UserReadGuard user)
        {
            base.Refresh(user);

            var questState = QuestStateRef.Get(user);

            // A quest without an open state cannot be shown, so the form falls back to the
            // previously open form and leaves its properties unchanged.
            if (!user.Quests.HasOpenState(questState.QuestId))
            {
                AppViewModel.Forms.OpenPrevious();
                return;
            }

            var result = GetBattleQuestResultType(user, questState);

            StatusId.Set((int)result);
            
            RewardText.SetLocalizedValue(GetRewardButtonText(GetBattleQuestResultType(user, questState)));

            ProgressText.Set(Localizer.Instance.Localize("forms-questInfo-commonProgress"));

            AvailableRobbery.Set(GetAvalilableRobberyAmount(user, questState));
        }

        /// <summary>
        /// Returns an empty string for quests without completions, for completed quests, for quests
        /// with no battle completion or no order, and for intelligence orders.
        /// </summary>
        private static string GetAvalilableRobberyAmount(UserReadGuard user, QuestState state)
        {
            if (state.Completions == null || state.Completions.Count == 0
                || state.StateId == QuestStateId.Completed)
            {
                return string.Empty;
            }

            var battleCompletion = user.Quests.GetCompletionByBattle(state);

            if (battleCompletion?.OrderId == null || battleCompletion.OrderId == TroopsOrderId.Intelligence)
            {
                return string.Empty;
            }

            var defaultText = Localizer.Instance.Localize("forms-quests-achievement-availableRobebry");

            // With target resources and an initial count set, the remainder is the initial count
            // minus robberies done, e.g. 5 - 2 gives the label followed by 3; otherwise the user's
            // own robbery counter is shown.
            var availableRobberyAmount = battleCompletion.TargetResources != null && battleCompletion.InitialRobberyCount != null ?
                battleCompletion.InitialRobberyCount - battleCompletion.RobberyCount : user.Units.RobberyCounter;

            return $"{defaultText} {availableRobberyAmount}";
        }

        private static string GetRewardButtonText(BattleQuestResultType battleQuestResultType)
        {
            // Both values are localization keys; only a failed battle gets the plain OK key.
            return battleQuestResultType != BattleQuestResultType.False ? "forms-questInfo-claimReward" : "global-app_ok";
        }

        private static BattleQuestResultType GetBattleQuestResultType(UserReadGuard user, QuestState questState)
        {
            var battleCompletion = user.Quests.GetCompletionByBattle(questState);

            if (battleCompletion == null)
            {
                return BattleQuestResultType.NonBattle;
            }

            var battleRobberyCount = battleCompletion.InitialRobberyCount;
            var currentBattleRobberyCount = battleCompletion.RobberyCount;
            var demandLevel = battleCompletion.MinDemandedUserLevel;
            var currentResources = battleCompletion.GotResources;
            var battleResources = battleCompletion.TargetResources;

            // A deadline still in the future counts as success before any target is checked.
            if (questState.TimeDeadline != null && questState.TimeDeadline > user.Normalization.Time)
            {
                return BattleQuestResultType.True;
            }

            // Fails when gathered resources are below the target, when fewer robberies were done
            // than required, or when a demanded level exists and at least one robbery was made;
            // e.g. 40 of 100 resources gives False.
            if (((battleResources != null && currentResources < battleResources)) 
                || (battleRobberyCount != null && currentBattleRobberyCount < battleRobberyCount)
                || (demandLevel != null && currentBattleRobberyCount > 0))
            {
                return BattleQuestResultType.False;
            }

            return BattleQuestResultType.True;
        }

        protected override string GetDescriptionText(UserReadGuard user, QuestState state, Quest quest)
        {
            // Before completion the intro text is preferred, and the main text is used when the
            // intro is null or empty.
            if (state.StateId != QuestStateId.Completed)
            {
                return !string.IsNullOrEmpty(quest.IntroText) ? quest.IntroText : quest.Text;
            }

            // For a completed quest, the description and, on failure, the reward text are written
            // directly here according to the battle outcome.
            switch (GetBattleQuestResultType(user, state))
            {
                case BattleQuestResultType.False:
                    DescriptionText.Set(quest.OutroText2);
                    RewardText.Set(Localizer.Instance.Localize("global-app_ok"));
                    break;

                case BattleQuestResultType.True:
                case BattleQuestResultType.NonBattle:
                    DescriptionText.Set(quest.OutroText ?? string.Empty);
                    break;
            }

            return quest.OutroText ?? string.Empty;
        }

        protected override QuestsUtils.QuestTargetType? GetQuestTargetType(QuestState questState, SceneObjectType sot)
        {
            return QuestsUtils.GetQuestTarget(true, questState, sot);
        }

        protected override int? GetIconIndex(UserReadGuard user, QuestState state, Quest quest, SceneObjectType sot)
        {
            return QuestsHelper.GetAchievementQuestTexture(state);
        }
    }
}
