/*
 * Adds IsClosedQuest to a story-map item. Base Refresh runs first, so IsStory, StoryId, StepId and
 * State reflect current data. For a story item, closed means no opened quest targets this story
 * and step through a raid-location completion, and the user's completed step has reached StepId.
 * For any other item, it is true when State is 0.
 */
using System.Linq;

using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Radar;

namespace Assets.Mobile.ViewModel.Base.Forms.SideMissions
{
    public class SideMissionFormItemContext : StoryMapItemContext
    {
        public readonly BoolProperty IsClosedQuest = new BoolProperty();

        protected override void Refresh(UserReadGuard user)
        {
            base.Refresh(user);

            if (IsStory)
            {
                QuestState quest = user.Quests.OpenedStates.FirstOrDefault(
                    (state) => state.Completions != null &&
                           state.Completions.Any(
                               (completion) => completion.RaidLocation != null
                                               && completion.RaidLocation.StoryId == StoryId
                                               && completion.RaidLocation.StepId == StepId));

                IsClosedQuest.Set(quest == null && (user.Raids.GetCompletedStep(StoryId) >= StepId));
            }
            else
            {
                IsClosedQuest.Set(State == 0);
            }
        }
    }
}
