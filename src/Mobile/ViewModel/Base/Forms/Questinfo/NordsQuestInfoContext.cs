/*
 * Quest info for the Nords variant, which differs only by filling the quest transfer with a
 * NordsQuestTransferContext built from the user and quest reference.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;

namespace Assets.Mobile.ViewModel.Base.Forms.Questinfo
{
    public class NordsQuestInfoContext : QuestInfoContext
    {
        protected override void SetQuestTransferContext(UserReadGuard user, UserRef<QuestState> questStateRef)
        {
            QuestTransfer.SetValue(new NordsQuestTransferContext(user, questStateRef));
        }
    }
}
