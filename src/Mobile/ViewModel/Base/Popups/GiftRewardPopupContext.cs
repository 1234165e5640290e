using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// A gift quest that is ready: its name, icon and prizes, and the button that takes them by
    /// closing the quest. Openers give either the quest state or a reference to it.
    /// </summary>
    public class GiftRewardPopupContext : PopupContextRefreshable<GiftRewardPopupContext.State>
    {
        #region Fields to view

        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty GiftIconName = new StringProperty();
        public readonly ContextList<TrophyItemRegularContext> Reward = new ContextList<TrophyItemRegularContext>();

        #endregion

        private UserRef<QuestState> _stateRef;

        #region Setup

        protected override bool NullableState
        {
            get { return false; }
        }

        protected override void Set()
        {
            _stateRef = CurrentState.QuestStateRef;
            MarkAsDirtyAndResubscribe();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // A state given as is is looked up once, so the prizes follow later changes to it.
            if (_stateRef.IsNull && CurrentState.QuestState != null)
                _stateRef = new UserRef<QuestState>(user, CurrentState.QuestState);
            if (_stateRef.IsNull)
                return;

            Subscriber.Enable(user.Quests.QuestStateChanged, _stateRef.Get(user));
        }

        protected override void Refresh(UserReadGuard user)
        {
            if (_stateRef.IsNull)
                return;

            var state = _stateRef.Get(user);
            var quest = state == null ? null : user.Quests[state.QuestId];
            if (quest == null)
                return;

            Name.Set(quest.Name);
            GiftIconName.Set(quest.IconUrlMobile);
            Reward.Set(user, TrophiesHelper.GetTrophyItemContexts(user, user.Quests.GetBonuses(quest, state)));
        }

        #endregion

        #region Flow

        public void OnGetRewardClick()
        {
            if (_stateRef.IsNull)
                return;

            // The prizes come with the quest's closing.
            new CloseQuestCmd(_stateRef).Execute();
            ClosePopup();
        }

        #endregion

        public class State
        {
            public QuestState QuestState;
            public UserRef<QuestState> QuestStateRef;
        }
    }
}
