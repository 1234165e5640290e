/*
 * Drives the quests form. Each refresh builds the recommended quest item, then fills the quest
 * list from QuestsFilterHelper with that quest left out, then sets the wizard-target, completed
 * and tutorial flags. OnEnabled creates the CloseQuestContext that the list items share, and
 * OnDisabled flushes it, so Refresh relies on OnEnabled having run first. Subscribe restores the
 * remembered-scroll flag from the saved State, and Refresh sets it to true again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Assets.Core.Model.AppModel;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Mobile.ViewModel.Base.Forms.Quests
{
    public class QuestsContext : FormContext<QuestsContext.State>
    {
        /// <summary>
        /// Built without the recommended quest, which is held separately in RecommendedQuest.
        /// </summary>
        public readonly ContextList<QuestItemContext> QuestsCollection = new ContextList<QuestItemContext>();

        public readonly VariableContext<QuestItemContext> RecommendedQuest = new VariableContext<QuestItemContext>(null);

        public readonly IntProperty ScrollPosIndex = new IntProperty();
        public readonly BoolProperty RememberScrollPositionVal = new BoolProperty();

        public readonly BoolProperty HasCompletedQuests = new BoolProperty();
        public readonly BoolProperty RecommendedQuestIsTutorial = new BoolProperty();

        public readonly BoolProperty TutorialCompleted = new BoolProperty();

        public readonly BoolProperty HasWizardTarget = new BoolProperty();

        public Action OnQuestsLoaded;

        protected CloseQuestContext CloseQuestsContext;

        /// <summary>
        /// Filled through the out argument in Refresh and is -1 when there is no recommended quest;
        /// the list builders compare it against each state's prototype id.
        /// </summary>
        protected long RecommendedQuestId;

        public QuestsContext()
        {
                   
        }

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.SetLocalizedValue("forms-questsForm-headerTitle");
        }

        protected override void OnEnabled()
        {
            CloseQuestsContext = new CloseQuestContext();
        }

        protected override void OnDisabled()
        {
            // Flushes the same CloseQuestContext instance that OnEnabled created and that every
            // list item built since then was given.
            CloseQuestsContext.Flush();
        }

        protected override void Subscribe(UserReadGuard user)
        {            
            Subscriber.Enable(user.Quests.QuestStateChanged);
            Subscriber.Enable(user.Quests.StatesChanged);

            if (CurrentState != null)
            {
                RememberScrollPositionVal.Set(CurrentState.RememberScrollPosition);
            }
        }

        protected override void Refresh(UserReadGuard user)
        {
            // Must run before SetQuestsList, because this call fills RecommendedQuestId, which the
            // list uses to skip the recommended quest.
            SetRecommendedQuest(user, QuestsFilterHelper.GetRecommendedQuestParams(user, out RecommendedQuestId));

            // Shifts the id down by 200000 for the tutorial range check below. For example, 200015
            // becomes 15, while the -1 used for no recommendation becomes -200001.
            var qPrototypeId = RecommendedQuestId - 200000L;
            var questData = StaticData.Current.QuestData;

            SetQuestsList(user);

            if (RecommendedQuest != null && RecommendedQuest.Value != null)
            {
                RecommendedQuest.Value.IsWizardTarget.Set(IsWizardTarget(RecommendedQuest.Value));
            }

            if (QuestsCollection != null && QuestsCollection.List != null)
            {
                var taken = false;
                
                // Only the first qualifying completed item becomes the wizard target; once taken
                // is true, every later item is set to false. For example, qualifying items at
                // positions 2 and 4 mark only position 2.
                foreach (var completedItem in QuestsCollection.List.Where(item => item.IsCompleted))
                {
                    var isWizardTarget = !taken && IsWizardTarget(completedItem);
                    completedItem.IsWizardTarget.Set(isWizardTarget);
                    taken |= isWizardTarget;
                }

                HasWizardTarget.Set(taken);                
            }

            if (OnQuestsLoaded != null)
            {
                // Invoked after the list and wizard flags are set, but before HasCompletedQuests
                // and the tutorial flags are updated.
                OnQuestsLoaded();
            }            

            RememberScrollPosition();

            HasCompletedQuests.Set(QuestsFilterHelper.CheckForCompletedQuests(user));
            
            // True only when both bounds exist and the shifted id lies between them, inclusive.
            RecommendedQuestIsTutorial.Set(questData.TutotialQuestMinPrototypeId != null &&
                                           qPrototypeId >= questData.TutotialQuestMinPrototypeId &&
                                           questData.TutotialQuestMaxPrototypeId != null &&
                                           qPrototypeId <= questData.TutotialQuestMaxPrototypeId);

            // Counts as completed only when a state for prototype -1 exists and its state is
            // Completed.
            var tutState = user.Quests.GetStateByPrototype(-1);
            TutorialCompleted.Set(tutState != null && tutState.StateId == QuestStateId.Completed);
        }

        private static bool IsWizardTarget(QuestItemContext item)
        {
            if (item == null)
            {
                return false;
            }

            // Users in the wizard A/B group are matched against the fixed NewWizardPrototypeIds
            // set; everyone else falls back to the item's IsFirstInGroup flag.
            return AbTest.IsUserInGroup(Assets.Core.Model.Common.AbTests.AbTestGroupId.ElvesUnityWizard) ? 
                Forms.Questinfo.QuestsHelper.NewWizardPrototypeIds.Contains(item.QuestPrototypeId) : 
                item.IsFirstInGroup;
        }

        protected virtual void SetRecommendedQuest(UserReadGuard user, QuestItemContext.Params data)
        {
            var model = new QuestItemContext();
            model.Set(user, data);

            RecommendedQuest.SetValue(model);
        }

        protected virtual void SetQuestsList(UserReadGuard user)
        {
            QuestsCollection.Set(user, QuestsFilterHelper.GetSortedQuestsList(user, CloseQuestsContext, RecommendedQuestId));
        }

        private void RememberScrollPosition()
        {
            // Set even when there is no saved State, so the property is true after every refresh.
            RememberScrollPositionVal.Set(true);
            if (CurrentState == null) return;

            CurrentState.RememberScrollPosition = true;
        }

        public class State
        {
            public bool RememberScrollPosition;
            public Vector3 ScrollPosition;
        }
    }
}
