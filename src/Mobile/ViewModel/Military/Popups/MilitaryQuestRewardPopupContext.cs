/*
 * Shows a completed quest's title and reward trophies in a popup and lets the player collect them.
 * Refresh resolves the quest state from the popup's State, looks up its quest and required scene
 * object, and fills QuestName and QuestReward. The reward click closes the quest through a
 * command, then closes the popup.
 */
using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;

namespace Assets.Mobile.ViewModel.Military.Popups
{
    public class MilitaryQuestRewardPopupContext : PopupContextRefreshable<MilitaryQuestRewardPopupContext.State>
    {
        public readonly StringProperty QuestName = new StringProperty();
        public readonly ContextList<TrophyItemRegularContext> QuestReward = new ContextList<TrophyItemRegularContext>();


        public MilitaryQuestRewardPopupContext()
        {
        }

        protected override void Refresh(UserReadGuard user)
        {
            // Refresh can run before a state is assigned or after the referenced quest state is
            // gone; in both cases the name and reward lists keep their previous contents.
            if (CurrentState == null)
                return;

            var questState = CurrentState.QuestState.Get(user);
            if (questState == null)
                return;

            var quest = user.Quests[questState.QuestId];
            var sceneObject = RequiredSceneObjectHelper.GetRequiredSceneObject(user, questState);

            // sceneObject may be null, so the title is built with a null type instead of failing.
            QuestName.Set(QuestsHelper.GetQuestTitle(quest, questState, sceneObject?.Type));
            QuestReward.Set(user, TrophiesHelper.GetTrophyItemContexts(user, GetQuestBonuses(questState, quest)));
        }

        /// <summary>
        /// Prefers bonuses stored on the quest state over those on the quest definition, and
        /// returns null when neither has any.
        /// </summary>
        private UserPrize GetQuestBonuses(QuestState questState, Quest quest)
        {
            if (questState.Bonuses != null)
                return questState.Bonuses;

            if (quest != null && quest.Bonuses != null)
                return quest.Bonuses;

            return null;
        }

        public void OnGetRewardClick()
        {
            var cmd = new CloseQuestCmd(CurrentState.QuestState);
            cmd.Execute();
            
            ClosePopup();
        }

        public class State
        {
            public UserRef<QuestState> QuestState;

        }
    }
}
