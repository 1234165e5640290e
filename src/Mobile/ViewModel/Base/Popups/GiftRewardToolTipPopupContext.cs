/*
 * Shows the name and prizes of one gift quest, found through a reference into the user's quests.
 * Set only marks the context dirty, so the work happens in Refresh under a read guard. Refresh
 * resolves the reference, then looks up the quest by its id, and sets nothing if either step
 * fails.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Tooltip over a gift: the gift quest's name and the prizes it gives. It sends no commands.
    /// </summary>
    public class GiftRewardToolTipPopupContext : PopupContextRefreshable<GiftRewardToolTipPopupContext.State>
    {
        #region Fields to view

        public readonly StringProperty Name = new StringProperty();
        public readonly ContextList<TrophyItemRegularContext> Reward = new ContextList<TrophyItemRegularContext>();

        #endregion

        #region Setup

        /// <summary>
        /// Refresh reads CurrentState.Quest without checking the state itself.
        /// </summary>
        protected override bool NullableState
        {
            get { return false; }
        }

        protected override void Set()
        {
            MarkAsDirty();
        }

        protected override void Refresh(UserReadGuard user)
        {
            if (CurrentState.Quest.IsNull)
                return;

            // The quest state is read through the guard on each refresh, so the prizes use its
            // current values.
            var state = CurrentState.Quest.Get(user);
            var quest = state == null ? null : user.Quests[state.QuestId];
            // A quest that is gone keeps the previous name and prizes.
            if (quest == null)
                return;

            Name.Set(quest.Name);
            Reward.Set(user, TrophiesHelper.GetTrophyItemContexts(user, user.Quests.GetBonuses(quest, state)));
        }

        #endregion

        #region Flow

        public void OnClose()
        {
            Close(false);
        }

        #endregion

        public class State
        {
            /// <summary>
            /// If this reference is null, Refresh sets nothing.
            /// </summary>
            public UserRef<QuestState> Quest;
        }
    }
}
