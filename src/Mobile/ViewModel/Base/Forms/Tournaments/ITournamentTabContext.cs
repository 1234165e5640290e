/*
 * Tournament tab context, set from a UserReadGuard and a UserRef to a QuestState.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
    public interface ITournamentTabContext : IContext
    {
        void Set(UserReadGuard user, UserRef<QuestState> questStateRef);
    }
}
