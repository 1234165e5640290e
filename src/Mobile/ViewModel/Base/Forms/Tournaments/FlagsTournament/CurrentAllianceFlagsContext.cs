/*
 * Shows the flag list for the user's own alliance in the flags tournament. Set stores the quest
 * state reference and passes its prototype and the alliance id to the base class. Subscribe and
 * GetAllianceFlagsItemParams both stop early while Set has stored no reference.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments.FlagsTournament
{
    public class CurrentAllianceFlagsContext : AllianceCapturedFlagsBaseContext, ITournamentTabContext
    {
        private UserRef<QuestState> _questStateRef;

        public void Set(UserReadGuard user, UserRef<QuestState> questStateRef)
        {
            // Without an alliance or a quest state, no reference is stored, so subscriptions and
            // the flag list stay empty.
            if (questStateRef.IsNull || !user.Alliance.HasAlliance)
            {
                return;
            }

            _questStateRef = questStateRef;
            var state = questStateRef.Get(user);
            Set(user, state.PrototypeId, user.Alliance.Id);
        }


        protected override void Subscribe(UserReadGuard user)
        {
            base.Subscribe(user);

            if (_questStateRef.IsNull)
            {
                return;
            }
            // Listens to the tracked quest state and to the alliance city, the two sources
            // GetAllianceFlagsItemParams reads.
            Subscriber.Enable(user.Quests.QuestStateChanged, _questStateRef.Get(user));
            Subscriber.Enable(user.Alliance.City.OnChanged);
        }

        protected override IEnumerable<AllianceFlagsItemContext.Params> GetAllianceFlagsItemParams(UserReadGuard user, int prototypeId)
        {
            if (_questStateRef.IsNull)
            {
                return null;
            }

            var state = _questStateRef.Get(user);
            // The own flag location comes first, followed by the flags recorded on the alliance
            // city for this tournament prototype.
            var flag = TournamentHelper.GetCurrentAllianceFlagLocation(user, state).ToList();
            var capturedFlagsParams = TournamentHelper.GetCapturedFlagsParams(user, user.Alliance.City.TournamentFlags, state.PrototypeId, null);

            return flag.Concat(capturedFlagsParams);
        }
    }
}
