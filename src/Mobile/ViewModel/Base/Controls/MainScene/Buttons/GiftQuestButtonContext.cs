/*
 * A main-UI button that becomes visible once the user's tracked dynamic-gift quest is completed.
 * Clicking it opens the gift reward popup for that quest. Set chooses the quest and stores it as a
 * user reference before base.Set runs. Subscribe, GetVisibility and OnClick each return early, or
 * report hidden, when no quest was found.
 */
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Buttons
{
    public class GiftQuestButtonContext : MainUiButtonContext
    {
        private UserRef<Core.Model.Gameplay.Quests.Data.QuestState> _questStateRef;

        

        public GiftQuestButtonContext()
        {
            
        }

        public override void Set(UserReadGuard user)
        {
            // When several opened states are dynamic gifts, the last one in OpenedStates order is
            // taken. When none is, the default is wrapped.
            var lastStateRef = user.Quests.OpenedStates.LastOrDefault(
                s => user.Quests.IsDynamicGift(s));
            _questStateRef = new UserRef<Core.Model.Gameplay.Quests.Data.QuestState>(user, lastStateRef);

            base.Set(user);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            if(_questStateRef.IsNull)
                return;

            // Only changes of this one quest state are listened to, not every quest.
            Subscriber.Enable(
                user.Quests.QuestStateChanged,
                _questStateRef.Get(user));
        }

        protected override void Refresh(UserReadGuard user)
        {
            IsVisible.Set(GetVisibility(user));
        }

        protected override bool GetVisibility(UserReadGuard user)
        {
            if (_questStateRef.IsNull)
                return false;

            var quest = _questStateRef.Get(user);
            
            // Any state other than Completed hides the button.
            return quest.StateId == QuestStateId.Completed;
        }

        public override void OnClick()
        {
            if(_questStateRef.IsNull)
                return;

            // The popup is handed the same reference, not a resolved quest state.
            AppViewModel.Popups.Open(PopupType.GiftRewardPopup,
                new GiftRewardPopupContext.State
                {
                    QuestStateRef = _questStateRef
                });
        }
    }
}
