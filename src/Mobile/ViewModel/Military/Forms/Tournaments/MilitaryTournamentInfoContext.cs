using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;

namespace Assets.Mobile.ViewModel.Military.Forms.Tournaments
{
    /// <summary>
    /// Description tab of the military tournament form: a running tournament is shown with the
    /// military in-progress info, whose reward lists hold the military trophy items.
    /// </summary>
    public class MilitaryTournamentInfoContext : TournamentInfoContext
    {
        protected override void SetInProgressInfo(UserReadGuard user, QuestState questState)
        {
            var inProgressInfo = new MilitaryTournamentInProgressInfoContext();
            inProgressInfo.Set(user, questState);
            InProgressInfo.SetValue(inProgressInfo);
        }
    }
}
