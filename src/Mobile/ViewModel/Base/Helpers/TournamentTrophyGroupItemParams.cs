using Assets.Core.Model.Gameplay.Quests.Data;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
    /// <summary>
    /// One reward scale of a tournament, as TournamentRewardHelper.GetTournamentTrophyParams hands
    /// it to a trophy group row.
    /// </summary>
    public class TournamentTrophyGroupItemParams
    {
        public TournamentReward Reward;
        public QuestState TournamentState;
        public double BonusScaleCoef;
        public long CollectedPoints;
    }
}
