/*
 * Quest info context whose only override fills QuestTransfer with a new QuestTransferContext built
 * from the user and the quest state reference.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Questinfo
{
    public class StormfallQuestInfoContext : QuestInfoContext
    {
        protected override void SetQuestTransferContext(UserReadGuard user, UserRef<QuestState> questStateRef)
        {
            QuestTransfer.SetValue(new QuestTransferContext(user, questStateRef));
        }
    }
}
