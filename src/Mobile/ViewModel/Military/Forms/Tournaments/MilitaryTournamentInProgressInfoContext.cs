/*
 * Tournament in-progress info that replaces the base reward setup. It builds a new
 * MilitaryTournamentRewardContext from the user and quest state on each call and stores it in
 * Reward after filling it.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;

namespace Assets.Mobile.ViewModel.Military.Forms.Tournaments
{
    public class MilitaryTournamentInProgressInfoContext : TournamentInProgressInfoContext
    {
        protected override void SetReward(UserReadGuard user, QuestState questState)
        {
            var rewardContext = new MilitaryTournamentRewardContext();
            rewardContext.Set(user, questState);
            Reward.SetValue(rewardContext);
        }
    }
}
