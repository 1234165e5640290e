/*
 * Makes the event selector's countdown for the attack/defence boost offer come from the offer
 * helper's remaining time.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;
using Assets.Mobile.ViewModel.Base.Helpers;
using System;
namespace Assets.Mobile.ViewModel.Base.Forms.GlobalEvents
{
	public class GlobalEventAttackDefenseBoostItemOfferContext : GlobalEventSelectorItemContext
	{
		protected override TimeSpan GetDurationTime(UserReadGuard user)
		{
			TimeSpan? offerLeftTime = AttackDefenseBoostItemOfferHelper.GetOfferLeftTime();
			// A missing offer time becomes a zero span.
			return offerLeftTime.HasValue ? offerLeftTime.Value : default(TimeSpan);
		}
	}
}
