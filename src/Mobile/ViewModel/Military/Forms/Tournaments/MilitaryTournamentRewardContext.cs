using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Military.Forms.Tournaments
{
    /// <summary>
    /// Rewards of a running military tournament: the same reward steps as the base, each built as
    /// a MilitaryTournamentTrophyGroupItemContext.
    /// </summary>
    public class MilitaryTournamentRewardContext : TournamentRewardContext
    {
        protected override void SetRewards(UserReadGuard user, TournamentTrophyGroupParams parameters)
        {
            var justAllianceRewards = new List<TournamentTrophyGroupItemParams>();
            var rewards = TournamentRewardHelper.GetTournamentTrophyParams(user, parameters, ref justAllianceRewards);
            rewards.AddRange(justAllianceRewards);
            Rewards.GetSetter(rewards).Set<MilitaryTournamentTrophyGroupItemContext>(user);
        }
    }
}
