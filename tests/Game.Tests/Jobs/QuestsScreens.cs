/*
 * Supplies the quest screens with the states their openers would give them, one ScreenOpening per
 * screen: the quest list, a quest's info, the reward popup of a completed quest, a story quest's
 * side mission and the daily quests. Each opening pairs a screen type with a factory for its
 * state. The factories that need the user read it only when they are called, so they see the user
 * as it is at that moment.
 */
using System.Collections.Generic;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.DailyQuests;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Forms.Quests;
using Assets.Mobile.ViewModel.Base.Forms.SideMissions;
using Assets.Mobile.ViewModel.Military.Popups;
using Game.Tests.Views;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The quests' screens that their openers give a state.
    /// </summary>
    public sealed class QuestsScreens : IScreenStates
    {
        public IEnumerable<ScreenOpening> Openings
        {
            // The getter is an iterator, so each enumeration builds new openings in this order,
            // and no state factory runs while the list is walked.
            get
            {
                // QuestButtonContext.OnClick, the main scene's quest button.
                yield return new ScreenOpening
                {
                    Screen = FormType.QuestsForm,
                    State = () => new QuestsContext.State { RememberScrollPosition = false }
                };
                // QuestItemContext.OnOpenQuestInfo, a quest of the list.
                yield return new ScreenOpening
                {
                    Screen = FormType.QuestInfoForm,
                    State = () =>
                    {
                        // The user read is disposed after the state is built. The quest passed is
                        // the recommended one, wrapped by UserRef.Make together with the user it
                        // came from.
                        using (var user = AppModel.ReadUser())
                            return new QuestInfoContext.State(UserRef.Make(user, user.Quests.GetRecommendedQuest()));
                    }
                };
                // MilitaryQuestButtonContext.OnBadgeClick, with a completed quest.
                yield return new ScreenOpening
                {
                    Screen = PopupType.QuestRewardPopup,
                    State = () =>
                    {
                        // The loop returns on the first completed quest, so only that one becomes
                        // the popup's quest state.
                        using (var user = AppModel.ReadUser())
                            foreach (QuestState completed in user.Quests.GetCompletedQuests())
                                return new MilitaryQuestRewardPopupContext.State { QuestState = UserRef.Make(user, completed) };
                        // Reached only when GetCompletedQuests yields nothing. The factory then
                        // gives null instead of a state.
                        return null;
                    }
                };
                // QuestItemContext.OnOpenQuestInfo, a story quest's first step.
                yield return new ScreenOpening
                {
                    Screen = FormType.SideMissionForm,
                    State = () => new SideMissionContext.State { StoryId = 1, StepId = 1 }
                };
                // SectorQuestsContext's daily quests.
                yield return new ScreenOpening
                {
                    Screen = FormType.DailyQuestsForm,
                    State = () => new DailyQuestsContext.State { Type = DailyQuestKind.Daily }
                };
            }
        }
    }
}
