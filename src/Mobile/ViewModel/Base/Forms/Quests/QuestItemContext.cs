/*
 * Backs one row of the quest list. Set copies what the row shows from the quest state and its
 * quest into bindable properties, and keeps the state reference and close-quest context for later
 * clicks. For quests still running, a periodic normalized refresh updates only the deadline
 * fields. It stops once there is no deadline or the quest has failed. A click opens the side
 * mission form for raid location quests or the quest info form otherwise. Claiming a reward queues
 * the quest in the shared close-quest context and flushes it unless completed quests remain.
 * Subclasses may override Set and reward visibility.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;
using UnityEngine;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.SideMissions;


namespace Assets.Mobile.ViewModel.Base.Forms.Quests
{
    public class QuestItemContext : RefreshableContext, ISettableContext2<QuestItemContext.Params>
    {
        //----------//
        //  Данные
        //----------//
        protected UserRef<QuestState> QuestStateRef;
        /// <summary>
        /// Shared across rows; OnClaimReward adds to it and flushes it.
        /// </summary>
        private CloseQuestContext _closeQuestContext;

        public readonly IntProperty GroupTypeId = new IntProperty();
        public readonly IntProperty QuestPrototypeId = new IntProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty GroupTypeTitle = new StringProperty();
        public readonly StringProperty DeadlineTimeTitle = new StringProperty();
        public readonly StringProperty DeadlineTimeValue = new StringProperty();
        public readonly StringProperty ButtonText = new StringProperty();

        public readonly BoolProperty IsFirstInGroup = new BoolProperty();
        public readonly BoolProperty IsLastInGroup = new BoolProperty();
        public readonly BoolProperty IsTemporary = new BoolProperty();
        public readonly BoolProperty IsCompleted = new BoolProperty();
        public readonly BoolProperty IsFailed = new BoolProperty();
        public readonly BoolProperty IsHighlightedQuest = new BoolProperty();
        public readonly BoolProperty IsWizardTarget = new BoolProperty();

        public readonly QuestProgressContext Progress = new QuestProgressContext();
        public readonly QuestIconContext Icon = new QuestIconContext();

        public readonly ContextList<TrophyItemMiniContext> RewardsList = new ContextList<TrophyItemMiniContext>();

        /// <summary>
        /// Input for one row: the state reference, the row's position in its group, the recommended
        /// flag, the close-quest context and the group.
        /// </summary>
        public struct Params
        {
            public UserRef<QuestState> QuestStateRef;
            public bool IsFirstInGroup;
            public bool IsLastInGroup;
            public bool IsRecommended;
            public CloseQuestContext CloseQuestContext;
            public QuestItemHelper.QuestGroup Group;
        }

        public virtual void Set(UserReadGuard user, Params data)
        {
            // A null reference returns before anything is stored.
            if (data.QuestStateRef.IsNull)
                return;
            QuestStateRef = data.QuestStateRef;
            _closeQuestContext = data.CloseQuestContext;
            var state = data.QuestStateRef.Get(user);
            var quest = user.Quests[state.QuestId];
            // For an unknown quest id, the reference and close context are stored but no property
            // is set.
            if (quest == null)
                return;
            var isFailed = user.Quests.IsFailed(state);
            var requiredSceneObject = RequiredSceneObjectHelper.GetRequiredSceneObject(user, state);
            var isCompleted = state.StateId == QuestStateId.Completed;

            QuestPrototypeId.Set(quest.PrototypeId);
            IsCompleted.Set(isCompleted);
            IsFailed.Set(isFailed);
            IsFirstInGroup.Set(data.IsFirstInGroup);
            IsLastInGroup.Set(data.IsLastInGroup);
            IsHighlightedQuest.Set(CheckIsHighlightedQuest(state, quest));

            GroupTypeTitle.Set(QuestItemHelper.GetQuestGroupTitle(data.Group));
            GroupTypeId.Set((int)data.Group);

            Title.Set(QuestsHelper.GetQuestTitle(quest, state, requiredSceneObject));
            ButtonText.Set(QuestItemHelper.GetClaimRewardButtonText(user, state));
            // Set passes the flags it has already computed; RefreshOnNormalized uses the overload
            // that computes them again.
            SetTimeDeadlineInfo(user.Quests.LeftTimeToDeadLine(state), isFailed, isCompleted);
            Icon.Set(user, state, quest, requiredSceneObject);

            Progress.Set(data.QuestStateRef);
            
            // Rewards come from the state's own bonuses when present, otherwise from the quest's.
            // When rewards are hidden, null is passed to RewardsList.
            var rewards = ValidateRewardVisibility(state, data.IsRecommended, isFailed) ? TrophiesHelper.GetTrophyItemContexts(
                user,
                state.Bonuses ?? quest.Bonuses) : null;
            RewardsList.Set(user, rewards);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            if (QuestStateRef.IsNull)
                return;
            var state = QuestStateRef.Get(user);
            // Completed or failed quests are not subscribed, so their deadline fields stay as Set
            // left them.
            if(state.StateId == QuestStateId.Completed || user.Quests.IsFailed(state))
                return;

            Subscriber.EnableOnNormalized();
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            if (QuestStateRef.IsNull)
                return;

            var state = QuestStateRef.Get(user);
            var deadlineTimeSpan = user.Quests.LeftTimeToDeadLine(state);
            SetTimeDeadlineInfo(user, deadlineTimeSpan, state);
            // The refresh stops once the deadline is gone or the quest has failed; a running quest
            // keeps being refreshed.
            if(deadlineTimeSpan == null || user.Quests.IsFailed(state))
                Subscriber.DisableOnNormalized();
        }

        protected virtual bool ValidateRewardVisibility(QuestState questState, bool isRecommended, bool isFailed)
        {
            var isCompleted = questState != null && questState.StateId == QuestStateId.Completed;
            // Example: a completed quest that has not failed shows rewards, a recommended quest in
            // progress shows them, and a failed quest always hides them.
            return (isCompleted || isRecommended) && !isFailed;
        }

        private static bool CheckIsHighlightedQuest(QuestState questState, Quest quest)
        {
            // Prototype id -1 or the raid story category marks the row as highlighted.
            return questState.PrototypeId == -1 || quest.CategoryId == QuestCategoryId.RaidStory;
        }
        
        private void SetTimeDeadlineInfo(UserReadGuard user, TimeSpan? deadlineTimeSpan, QuestState state)
        {
            SetTimeDeadlineInfo(deadlineTimeSpan, user.Quests.IsFailed(state), state.StateId == QuestStateId.Completed);
        }

        private void SetTimeDeadlineInfo(TimeSpan? deadlineTimeSpan, bool isFailed, bool isCompleted)
        {
            if(QuestStateRef.IsNull)
                return;
            var hasDeadline = deadlineTimeSpan != null;
            // Needs a deadline, then is false only for a quest that is completed and not failed.
            // Example: a deadline on a failed quest gives true.
            IsTemporary.Set(hasDeadline && (isFailed || !isCompleted));
            DeadlineTimeTitle.Set(QuestsHelper.GetQuestDeadlineTitle(isFailed));
            // The remaining time is formatted only when there is a deadline and the quest has not
            // failed; otherwise the text is empty.
            DeadlineTimeValue.Set(!hasDeadline || isFailed ? string.Empty : FormatHelper.GetDateTimeString(deadlineTimeSpan.Value, DateFormatModes.Full, false, false, false, false));
        }

        public void OnOpenQuestInfo()
        {
            if(QuestStateRef.IsNull)
                return;
            QuestState questState;
            bool isFailed;
            using (var user = AppModel.ReadUser())
            {
                questState = QuestStateRef.Get(user);
                isFailed = user.Quests.IsFailed(questState);
            }
            // Clicking a failed quest does nothing.
            if(isFailed)
                return;

            QuestCompletionRaidLocation raidLocationCompletion;
            using (var user = AppModel.ReadUser())
            {
                raidLocationCompletion = user.Quests.GetCompletionByRaidLocation(questState);
            }

            // A raid quest needs both a story id and a step id; if either is missing, the quest
            // info form opens instead.
            var isRaidQuest = raidLocationCompletion != null && raidLocationCompletion.StoryId != null && raidLocationCompletion.StepId != null;
            if (isRaidQuest)
            {
                AppViewModel.Forms.Open(FormType.SideMissionForm, new SideMissionContext.State
                {
                    StoryId = raidLocationCompletion.StoryId.Value,
                    StepId = raidLocationCompletion.StepId.Value
                });
                return;
            }
            
            AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(QuestStateRef));
        }

        public void OnClaimReward()
        {
            if(QuestStateRef.IsNull)
                return;
            // The quest is queued first. If completed quests still remain, the flush is skipped
            // and the quest stays queued in the shared context.
            _closeQuestContext.AddQuest(QuestStateRef, null);
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if(QuestsFilterHelper.CheckForCompletedQuests(user))
                    return;
            }
            _closeQuestContext.Flush();
        }
    }
}
