/*
 * Description tab of the flags tournament. It shows the in-progress info while the quest is New or
 * InProgress and the completed info once it is Completed, based on the quest state reference that
 * Set stores. Requests from the in-progress view to open the flags tab are passed up through
 * OnOpenFlagsTab.
 */
using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments.FlagsTournament
{
    public class FlagsTournamentInfoContext : RefreshableContext, ITournamentTabContext
    {
        public readonly FlagsTournamentInProgressInfoContext InProgressInfo = new FlagsTournamentInProgressInfoContext();
        public readonly FlagTournamentCompletedInfoContext CompletedInfo = new FlagTournamentCompletedInfoContext();

        public readonly IntProperty TournamentStateId = new IntProperty();

        private UserRef<QuestState> _questStateRef;

        public void Set(UserReadGuard user, UserRef<QuestState> questStateRef)
        {
            // Only stores the reference; Subscribe and Refresh read it later and do nothing while
            // it is null.
            _questStateRef = questStateRef;
        }

        public event Action<int> OnOpenFlagsTab;

        protected override void Subscribe(UserReadGuard user)
        {

            if (_questStateRef.IsNull)
            {
                return;
            }

            Subscriber.Enable(user.Quests.QuestStateChanged, _questStateRef.Get(user));
            // Adds the handlers attached to OnOpenFlagsTab at this moment to InProgressInfo's
            // event. Handlers added to OnOpenFlagsTab afterwards are not forwarded, and with none
            // attached nothing is added.
            InProgressInfo.OnOpenFlagsTab += OnOpenFlagsTab;
        }

        protected override void OnDisabled()
        {
            InProgressInfo.OnOpenFlagsTab -= OnOpenFlagsTab;
        }

        protected override void Refresh(UserReadGuard user)
        {
            if (_questStateRef.IsNull)
            {
                return;
            }
            var state = _questStateRef.Get(user);
            var questStateId = state.StateId;
            TournamentStateId.Set((int)questStateId);

            // Any other quest state leaves both child contexts unchanged.
            switch (questStateId)
            {
                case QuestStateId.New:
                case QuestStateId.InProgress:
                    InProgressInfo.Set(user, state);
                    break;
                case QuestStateId.Completed:
                    CompletedInfo.Set(user, state);
                    break;
            }
        }
    }
}
