/*
 * Description tab that shows either running or finished tournament details, chosen by the quest
 * state. Set only stores the reference; Subscribe listens for quest state changes and Refresh
 * picks the view. New and InProgress build a fresh in-progress context on each refresh, Completed
 * fills the one long-lived CompletedInfo, and any other state only updates TournamentStateId.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
    public class TournamentInfoContext : RefreshableContext, IContext, ITournamentTabContext
    {
        protected UserRef<QuestState> QuestStateRef;

        public readonly VariableContext<TournamentInProgressInfoContext> InProgressInfo = new VariableContext<TournamentInProgressInfoContext>(null);
        public readonly TournamentCompletedInfoContext CompletedInfo = new TournamentCompletedInfoContext();
        public readonly IntProperty TournamentStateId = new IntProperty();

        public TournamentInfoContext()
        {
        }

        /// <summary>
        /// Only stores the reference; the user guard is not used here.
        /// </summary>
        public void Set(UserReadGuard user, UserRef<QuestState> questStateRef)
        {
            QuestStateRef = questStateRef;
        }

        protected override void Subscribe(UserReadGuard user)
        {
            if (QuestStateRef.IsNull)
            {
                return;
            }

            Subscriber.Enable(user.Quests.QuestStateChanged, QuestStateRef.Get(user));
        }

        protected override void Refresh(UserReadGuard user)
        {
            if (QuestStateRef.IsNull)
            {
                return;
            }

            QuestState questState = QuestStateRef.Get(user);
            QuestStateId stateId = questState.StateId;
            // Raw quest state id, set for every state, including those the switch ignores.
            TournamentStateId.Set((int)stateId);

            switch (stateId)
            {
                case QuestStateId.New:
                case QuestStateId.InProgress:
                    // New and InProgress share the running view.
                    SetInProgressInfo(user, questState);
                    break;
                case QuestStateId.Completed:
                    CompletedInfo.Set(user, questState);
                    break;
            }
        }

        /// <summary>
        /// Creates a new context on every refresh instead of updating the previous one.
        /// </summary>
        protected virtual void SetInProgressInfo(UserReadGuard user, QuestState questState)
        {
            var inProgressInfo = new TournamentInProgressInfoContext();
            inProgressInfo.Set(user, questState);
            InProgressInfo.SetValue(inProgressInfo);
        }
    }
}
