/*
 * Military version of the tournament selector that only changes how the discount list is filled,
 * building each discount entry as a military discount item.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;
using Assets.Mobile.ViewModel.Military.Forms.GlobalEvents;

namespace Assets.Mobile.ViewModel.Military.Forms.Tournaments
{
	/// <summary>
	/// The military event list, whose discounts show their discount value.
	/// </summary>
	public class MilitaryTournamentSelectorContext : TournamentSelectorContext
	{
		protected override void SetDiscounts(UserReadGuard user, IEnumerable<GlobalEventSelectorItemContext.Params> discounts)
		{
			// The item type passed to Set decides how each discount entry is shown.
			Discounts.GetSetter(discounts).Set<MilitaryGlobalEventDiscountItemContext>(user);
		}
	}
}
