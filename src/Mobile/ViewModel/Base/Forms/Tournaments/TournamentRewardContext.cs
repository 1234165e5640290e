using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
	/// <summary>
	/// Rewards of a running tournament on the chosen tab: the reward steps for the points
	/// collected, alliance-only rewards after the others.
	/// </summary>
	public class TournamentRewardContext : TournamentRewardContextBase
	{
		public readonly ContextList<TournamentTrophyGroupItemContext<TournamentTrophyItemContext>> Rewards = new ContextList<TournamentTrophyGroupItemContext<TournamentTrophyItemContext>>();

		protected override void SetRewards(UserReadGuard user, TournamentTrophyGroupParams parameters)
		{
			var justAllianceRewards = new List<TournamentTrophyGroupItemParams>();
			var rewards = TournamentRewardHelper.GetTournamentTrophyParams(user, parameters, ref justAllianceRewards);
			rewards.AddRange(justAllianceRewards);
			Rewards.Set(user, rewards);
		}
	}
}
