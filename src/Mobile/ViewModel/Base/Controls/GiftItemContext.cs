/*
 * Presents one gift quest in a global-event selector list, taking its name, icon and deadline from
 * the user's quest state and the matching quest config. Set stores a UserRef to the state, and
 * each override resolves it through the UserReadGuard it is given. Every member returns early
 * while no state has been stored. Claiming opens the gift reward popup with the resolved state.
 */
using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using PopupType = Assets.Core.ViewModel.PopupType;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Core.Model;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class GiftItemContext : GlobalEventSelectorItemContext
    {
        private UserRef<QuestState> _stateRef;
        public readonly StringProperty GiftIconName = new StringProperty();

        public GiftItemContext()
        {
        }

        public UserRef<QuestState> StateRef
        {
            get { return _stateRef; }
        }
        
        public override void Set(UserReadGuard user, Params data)
        {
            // Data without a state is ignored entirely, keeping any earlier reference and skipping
            // base.Set.
            if (data.State == null)
                return;
            
            // The cast throws if data.State is not a QuestState.
            _stateRef = new UserRef<QuestState>(user, (QuestState) data.State);
            
            base.Set(user, data);
        }

        protected override void Initialize(UserReadGuard user)
        {
            if (_stateRef.IsNull)
                return;
            var state = _stateRef.Get(user);
            var questId = state.QuestId;
            var config = user.Quests[questId];
            // A quest with no config leaves Name and GiftIconName unchanged.
            if (config == null)
                return;
            Name.Set(config.Name);
            
            GiftIconName.Set(config.IconUrlMobile);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            if (_stateRef.IsNull)
                return;
            var state = _stateRef.Get(user);
            Subscriber.EnableOnNormalized();
            // Subscribes to state changes of this one quest, alongside normalization events.
            Subscriber.Enable(user.Quests.QuestStateChanged, state);
        }

        protected override DateTime? GetExpirationTime(UserReadGuard user)
        {
            if (_stateRef.IsNull)
                return null;
            var state = _stateRef.Get(user);
            // The quest deadline serves as the item's expiration time.
            return state.TimeDeadline;
        }

        public void OnGetReward()
        {
            if (_stateRef.IsNull)
                return;
            QuestState state;
            // The read guard is disposed before the popup opens, so only the resolved state object
            // is handed on.
            using (var user = AppModel.ReadUser())
            {
                state = _stateRef.Get(user);
            }
            AppViewModel.Popups.Open(PopupType.GiftRewardPopup, new GiftRewardPopupContext.State
            {
                QuestState = state
            });
        }
    }
}
