/*
 * Fills the tournament's selectable trophy groups from the given trophy parameters, creating each
 * entry as a military trophy item.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;

namespace Assets.Mobile.ViewModel.Military.Forms.Tournaments
{
	public class MilitaryTournamentTrophyGroupItemContext : TournamentTrophyGroupItemContext<TournamentTrophyItemContext>
	{
		protected override void SetTrophyGroups(UserReadGuard user, IEnumerable<TournamentTrophyItemContext.Params> throphyGoupParams)
		{
			this.SelectableTrophyGroups.GetSetter(throphyGoupParams).Set<MilitaryTournamentTrophyItemContext>(user);
		}
	}
}
