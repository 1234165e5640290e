/*
 * Form that shows one quest. RefreshContext resolves the quest state, classifies it with
 * QuestsUtils.GetQuestType, installs the matching QuestBaseContext subclass into CurrentContext,
 * and then sets the header title, the skip-button visibility and the transfer panel. SetQuestType
 * and SetQuestTransferContext are empty hooks for derived forms. OnHideButtonClick skips the quest
 * through a client-completion command and then leaves the form.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Questinfo
{
    public class QuestInfoContext : FormContext<QuestInfoContext.State>
    {
        public readonly VariableContext<QuestBaseContext> CurrentContext = new VariableContext<QuestBaseContext>(null);

        public readonly VariableContext<QuestTransferBaseContext> QuestTransfer = new VariableContext<QuestTransferBaseContext>(null);
        
        public readonly BoolProperty ShowHideButton = new BoolProperty();
       
        #region State

        /// <summary>
        /// Form parameter holding the quest reference; the parameterless constructor leaves it
        /// null, which OnHideButtonClick checks and RefreshContext expects to be set.
        /// </summary>
        public class State
        {
            public UserRef<QuestState> QuestState;

            public State(UserRef<QuestState> qs)
            {
                QuestState = qs;
            }

            public State()
            {
            }
        }

        #endregion
        
        public void RefreshContext(UserReadGuard user)
        {
            var state = CurrentState.QuestState.Get(user);
            var quest = user.Quests[state.QuestId];
            var type = QuestsUtils.GetQuestType(state.Completions, quest);

            // The hook receives the type before CurrentContext is replaced.
            SetQuestType(type);

            // A type with no matching case leaves the previous CurrentContext in place.
            switch (type)
            {
                case QuestsUtils.QuestType.Achievement:
                    CurrentContext.SetValue(new AchievementQuestContext(CurrentState.QuestState));
                    break;
                case QuestsUtils.QuestType.ConstructionBuildings:
                    CurrentContext.SetValue(new BuildingQuestContext(CurrentState.QuestState));
                    break;
                case QuestsUtils.QuestType.ConstructionTechnologies:
                    CurrentContext.SetValue(new TechnologyQuestContext(CurrentState.QuestState));
                    break;
                case QuestsUtils.QuestType.ConstructionTroops:
                    CurrentContext.SetValue(new TroopsQuestContext(CurrentState.QuestState));
                    break;
                case QuestsUtils.QuestType.RaidAndSimpleLocations:
                    CurrentContext.SetValue(new LocationsQuestContext(CurrentState.QuestState));
                    break;
                case QuestsUtils.QuestType.Ability:
                    CurrentContext.SetValue(new AbilityQuestContext(CurrentState.QuestState));
                    break;
                case QuestsUtils.QuestType.DynamicMine:
                    CurrentContext.SetValue(new DynamicMineQuestContext(CurrentState.QuestState));
                    break;
            }

            TitleText.Set(QuestsHelper.GetQuestTitle(quest, state, QuestsHelper.GetRequiredSot(user, state), false));
            ShowHideButton.Set(QuestsHelper.IsQuestCanBeSkipped(state));
            SetQuestTransferContext(user, CurrentState.QuestState);
        }

        protected virtual void SetQuestTransferContext(UserReadGuard user, UserRef<QuestState> questStateRef)
        {
            
        }

        protected virtual void SetQuestType(QuestsUtils.QuestType type)
        {
           
        }

        public void OnHideButtonClick()
        {
            if (CurrentState.QuestState.IsNull)
                return;

            QuestState state;
            QuestCompletionByClient completionByClient;

            // The state and its client completion are read inside a read guard, which is disposed
            // before the command is created.
            using (var user = AppModel.ReadUser())
            {
                state = CurrentState.QuestState.Get(user);

                completionByClient = user.Quests.GetCompletionByClient(state);
            }

            // Returns silently if there is no client completion, the quest cannot be skipped, or
            // it is already skipped.
            if(completionByClient == null || !QuestsHelper.IsQuestCanBeSkipped(state) || QuestsHelper.IsQuestStateSkipped(state))
                return;
            
            new TryCompleteQuestCmd(QuestCompletionByClientCode.Skipped, completionByClient.Param)
                .IfOk(cmd =>
                {
                    // On success the form is marked dirty and resubscribed, so its contexts
                    // refresh from the updated model.
                    MarkAsDirtyAndResubscribe();
                }).Execute();            

            // Called right after Execute is invoked, not inside the success callback.
            OnBackClick();
        }

    }
}
