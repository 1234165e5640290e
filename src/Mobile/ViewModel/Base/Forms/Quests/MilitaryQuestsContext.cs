/*
 * Fills the quest list and the recommended quest slot with military item contexts, using the
 * sorted list from the shared filter helper.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Military.Forms.Quests;

namespace Assets.Mobile.ViewModel.Base.Forms.Quests
{
    public class MilitaryQuestsContext : QuestsContext
    {
        protected override void SetQuestsList(UserReadGuard user)
        {
            // Each sorted entry is created as a MilitaryQuestItemContext but handled through the
            // QuestItemContext params type.
            QuestsCollection
                .GetSetter<QuestItemContext, QuestItemContext.Params>(QuestsFilterHelper.GetSortedQuestsList(user, CloseQuestsContext, RecommendedQuestId))
                .Set<MilitaryQuestItemContext>(user);
        }

        protected override void SetRecommendedQuest(UserReadGuard user, QuestItemContext.Params data)
        {
            // A new context is built on every call instead of reusing the previous recommended
            // item.
            var actContext = new MilitaryQuestItemContext();
            actContext.Set(user, data);
            RecommendedQuest.SetValue(actContext);
        }
    }
}
