/*
 * Specializes the quest info screen so that Refresh runs only RefreshContext. The screen uses the
 * base quest transfer context and exposes the quest type as an integer property for the view.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;

namespace Assets.Mobile.ViewModel.Military.Forms.Quests
{
    public class MilitaryQuestInfoContext : QuestInfoContext
    {
        #region Fields

        public readonly IntProperty QuestTypeId = new IntProperty();

        #endregion

        #region Protected Methods

        /// <summary>
        /// This skips base.Refresh and runs only RefreshContext.
        /// </summary>
        protected override void Refresh(UserReadGuard user)
        {
            RefreshContext(user);
        }

        protected override void SetQuestTransferContext(UserReadGuard user,
            UserRef<Core.Model.Gameplay.Quests.Data.QuestState> questStateRef)
        {
            // Builds the transfer context from the Base namespace, unlike the quest list item,
            // which uses the military transfer context.
            QuestTransfer.SetValue(new Base.Forms.Questinfo.QuestTransferContext(user, questStateRef));
        }

        protected override void SetQuestType(QuestsUtils.QuestType type)
        {
            // The enum is stored as its underlying integer so an IntProperty can hold it.
            QuestTypeId.Set((int)type);
        }

        #endregion
    }
}
