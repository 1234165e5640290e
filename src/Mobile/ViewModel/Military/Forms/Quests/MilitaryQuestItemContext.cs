/*
 * Represents one quest row in the military quest list. Each Set builds a military transfer context
 * for the row. Rewards are hidden only for failed quests. A click opens the quest info screen for
 * a fixed set of prototype ids and otherwise starts the row's transfer action.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Forms.Quests;

namespace Assets.Mobile.ViewModel.Military.Forms.Quests
{
    public class MilitaryQuestItemContext : QuestItemContext
    {
        #region Fields

        /// <summary>
        /// This is replaced on every Set. It stays null until Set has run, and Click checks for
        /// that.
        /// </summary>
        public readonly VariableContext<QuestTransferBaseContext> QuestTransfer = new VariableContext<QuestTransferBaseContext>();

        /// <summary>
        /// Quest prototype ids whose click opens the info screen instead of the transfer.
        /// </summary>
        private readonly int[] _questsWithDescription = new[]
        {
            215000,
            215001
        };

        #endregion

        #region Public Methods

        public override void Set(UserReadGuard user, Params data)
        {
            base.Set(user, data);

            // A fresh transfer context is bound to this row's quest state reference after the base
            // data is applied.
            QuestTransfer.SetValue(new MilitaryQuestTransferContext(user, data.QuestStateRef));
        }

        #endregion

        #region Protected methods

        protected override bool ValidateRewardVisibility(Core.Model.Gameplay.Quests.Data.QuestState questState, bool isRecommended, bool isFailed)
        {
            // Reward visibility depends only on the failed flag; the quest state and the
            // recommended flag are not consulted.
            return !isFailed;
        }

        #endregion

        #region Lobby methods

        public void Click()
        {
            // Clicks on completed quests, or on rows without a quest state reference, do nothing.
            if (IsCompleted)
                return;

            if (QuestStateRef.IsNull)
                return;

            Core.Model.Gameplay.Quests.Data.QuestState state;
            // The quest state is fetched under a read guard, and the guard is released before any
            // navigation happens.
            using (var user = AppModel.ReadUser())
            {
                state = QuestStateRef.Get(user);
            }

            // A listed prototype id opens quest info; any other quest goes to the transfer.
            if (_questsWithDescription.Contains(state.PrototypeId))
            {
                OnOpenQuestInfo();
            }
            else
            {
                // If Set has not yet provided a transfer context, the click is ignored.
                if (QuestTransfer.Value == null)
                    return;

                QuestTransfer.Value.ClickTransfer();
            }
        }
        #endregion
    }
}
