/*
 * Base view model for one quest's detail panel. It reads a quest state through a stored user
 * reference and fills bindable properties with the title, intro, description, steps, rewards,
 * progress, icon ids and a remaining-time string. Subscribe listens for quest-state changes and,
 * while a deadline lies ahead, for normalization ticks; RefreshOnNormalized then rewrites only the
 * countdown. Subclasses supply the required scene object and type, the target type, the icon index
 * and the bonuses through virtual hooks. Refresh resets QuestsUtils.LastInitedQuestPrototype and
 * records this quest's prototype id, and OnInitQuest later compares the two to decide whether to
 * go back or close.
 */
using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.Quests;

namespace Assets.Mobile.ViewModel.Base.Forms.Questinfo
{
    public abstract class QuestBaseContext : RefreshableContext
    {
        protected QuestBaseContext(UserRef<QuestState> state)
        {
            QuestStateRef = state;
        }

        #region ViewModel Properties

        public readonly StringProperty DescriptionText = new StringProperty();

        public readonly StringProperty IntroText = new StringProperty();

        public readonly StringProperty Text = new StringProperty();

        public readonly StringProperty Steps = new StringProperty();

        public readonly QuestProgressContext Progress = new QuestProgressContext();

        public readonly StringProperty ProgressText = new StringProperty();

        public readonly ContextList<TrophyItemRegularContext> QuestReward = new ContextList<TrophyItemRegularContext>();

        public readonly StringProperty Time = new StringProperty();

        public readonly BoolProperty IsCompleted = new BoolProperty();

        public readonly IntProperty CategoryIconId = new IntProperty();

        public readonly IntProperty QuestTargetType = new IntProperty();

        public readonly IntProperty IconIndex = new IntProperty();

        public readonly Property<SceneObjectType> ObjectType = new Property<SceneObjectType>();

        #endregion

        /// <summary>
        /// Set once by the constructor; every override returns early when it is null, so a context
        /// built with a null reference never fills its properties.
        /// </summary>
        protected UserRef<QuestState> QuestStateRef;

        /// <summary>
        /// Copied from the state on each Refresh so OnInitQuest can compare it with the shared
        /// marker.
        /// </summary>
        private int _prototypeId;
        /// <summary>
        /// Rebuilt on every Refresh from GetRequiredSceneObject, which returns null in this base
        /// class.
        /// </summary>
        protected UserRef<SceneObject> RequiredObjRef;

        protected override void Subscribe(Core.Model.Gameplay.UserReadGuard user)
        {
            if (QuestStateRef.IsNull)
                return;

            Subscriber.Enable(user.Quests.StatesChanged);

            var state = QuestStateRef.Get(user);

            // Only a deadline still in the future turns on normalization ticks; with a null or
            // past deadline the Time string is written only by Refresh.
            if (state.TimeDeadline != null && state.TimeDeadline > user.Normalization.Time)
            {
                Subscriber.EnableOnNormalized(user);
            }
        }

        protected override void RefreshOnNormalized(Core.Model.Gameplay.UserReadGuard user)
        {
            if (QuestStateRef.IsNull)
                return;

            var state = QuestStateRef.Get(user);

            var leftTimeSpan = user.Quests.LeftTimeToDeadLine(state);

            Time.Set(GetTimeString(leftTimeSpan, state));

            // A null span means no countdown remains, so the ticks are switched off; GetTimeString
            // has already produced an empty string for that case.
            if (!leftTimeSpan.HasValue)
                Subscriber.DisableOnNormalized();
        }

        protected override void Refresh(Core.Model.Gameplay.UserReadGuard user)
        {
            if (QuestStateRef.IsNull)
                return;

            var state = QuestStateRef.Get(user);
            var quest = user.Quests[state.QuestId];

            if (quest == null)
                return;

            var sot = GetRequiredSceneObjectType(user, state);
            RequiredObjRef = new UserRef<SceneObject>(user, GetRequiredSceneObject(user, state));

            ObjectType.Set(sot);

            // Clearing the shared marker here means OnInitQuest returns to the previous form only
            // if the marker is set to this prototype after this refresh.
            QuestsUtils.LastInitedQuestPrototype = -1;
            _prototypeId = state.PrototypeId;

            bool isCompleted = state.StateId == QuestStateId.Completed;

            var questTargetType = GetQuestTargetType(state, sot);

            // A null target type stops Refresh before the remaining properties are written, but
            // ObjectType and RequiredObjRef have already been updated.
            if (questTargetType == null)
                return;

            QuestTargetType.Set((int)questTargetType);
            // IsCompleted is true for failed states as well, while the text helpers below check
            // only for Completed.
            IsCompleted.Set(isCompleted || user.Quests.IsFailed(state));

            var iconIndex = GetIconIndex(user, state, quest, sot);

            // A null icon index leaves the previous IconIndex value in place.
            if (iconIndex != null)
                IconIndex.Set((int)iconIndex);

            QuestReward.Set(user, TrophiesHelper.GetTrophyItemContexts(user, GetQuestBonuses(user, state, quest)));

            Progress.Set(QuestStateRef);

            Text.Set(GetTitle(quest, state, sot));
            IntroText.Set(GetIntroText(quest, state));
            DescriptionText.Set(GetDescriptionText(user, state, quest));
            // Steps are shown only while the quest is not completed.
            Steps.Set(!isCompleted ? QuestsHelper.GetQuestSteps(quest) : string.Empty);

            Time.Set(GetTimeString(user.Quests.LeftTimeToDeadLine(state), state));

            CategoryIconId.Set((int)QuestItemHelper.GetQuestCategoryIconType(user, quest, state));
        }

        protected virtual string GetDescriptionText(Core.Model.Gameplay.UserReadGuard user, QuestState state, Quest quest)
        {
            // A completed quest shows its outro, or an empty string when that is null; otherwise
            // the intro is shown if non-empty, else the main text.
            return (state.StateId == QuestStateId.Completed)
                ? quest.OutroText ?? string.Empty
                : (!string.IsNullOrEmpty(quest.IntroText)
                    ? quest.IntroText
                    : quest.Text);
        }

        protected virtual SceneObject GetRequiredSceneObject(Core.Model.Gameplay.UserReadGuard user, QuestState questState)
        {
            return null;
        }

        protected virtual SceneObjectType GetRequiredSceneObjectType(Core.Model.Gameplay.UserReadGuard user, QuestState questState)
        {
            return null;
        }

        protected virtual QuestsUtils.QuestTargetType? GetQuestTargetType(QuestState questState, SceneObjectType sot)
        {
            return QuestsUtils.GetQuestTarget(false, questState, sot);
        }

        protected virtual int? GetIconIndex(Core.Model.Gameplay.UserReadGuard user, QuestState state, Quest quest, SceneObjectType sot)
        {
            // The default icon is the scene object type id, or null when there is no type.
            return sot == null ? null : (int?) sot.Id;
        }

        private static string GetTimeString(TimeSpan? leftTimeSpan, QuestState questState)
        {
            // For example, 90 seconds left on an active quest gives a full formatted string; a
            // null span, zero or negative seconds, a null state or a completed quest all give an
            // empty string.
            return leftTimeSpan != null && leftTimeSpan.Value.TotalSeconds > 0 && questState != null && questState.StateId != QuestStateId.Completed
               ? FormatHelper.GetDateTimeString(leftTimeSpan.Value, DateFormatModes.Full, false, false, false, false)
               : string.Empty;
        }

        private static string GetTitle(Quest quest, QuestState questState, SceneObjectType sot)
        {
            if (questState == null || quest == null || string.IsNullOrEmpty(quest.Text) || questState.StateId == QuestStateId.Completed)
                return string.Empty;

            // The panel title is built with the final flag true and ends with a period;
            // QuestInfoContext builds its header with false and no period.
            return QuestsHelper.GetQuestTitle(quest, questState, sot, true) + ".";
        }

        private static string GetIntroText(Quest quest, QuestState questState)
        {
            if (questState == null || quest == null || string.IsNullOrEmpty(quest.IntroText) || questState.StateId == QuestStateId.Completed)
                return string.Empty;

            return quest.IntroText;
        }

        protected virtual UserPrize GetQuestBonuses(Core.Model.Gameplay.UserReadGuard user, QuestState questState, Quest quest)
        {
            // Bonuses on the state take precedence over the quest's own; if both are null, null is
            // passed on to TrophiesHelper.
            if(questState.Bonuses != null)
                return questState.Bonuses;
            if (quest.Bonuses != null)
                return quest.Bonuses;

            return null;
        }

        public void OnGetRewardClick()
        {
            ExecuteCollectRewardCmd();
        }

        public void ExecuteCollectRewardCmd()
        {
            // Closes the quest on the server side of the model and, only if the command succeeds,
            // returns synchronously to the previous form.
            var cmd = new CloseQuestCmd(QuestStateRef, null);
            cmd.IfOk(cmd1 =>
            {
                Core.ViewModel.AppViewModel.Forms.OpenPreviousSync();
            }).Execute();
        }

        public void OnReplayClick()
        {

        }

        /// <summary>
        /// Returns to the previous form when this quest is the last one started since its Refresh
        /// reset the marker; otherwise it closes the form.
        /// </summary>
        public void OnInitQuest()
        {
            // A null quest reference always closes the form, whatever the marker holds.
            if (!QuestStateRef.IsNull && QuestsUtils.LastInitedQuestPrototype == _prototypeId)
                Core.ViewModel.AppViewModel.Forms.OpenPrevious();
            else
                Core.ViewModel.AppViewModel.Forms.Close();
        }
    }
}
