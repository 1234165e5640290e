/*
 * Carries two int-keyed dictionaries of hospital troop parameters, LossesRes and LossesMoney; it
 * has no behaviour.
 */
namespace Assets.Mobile.ViewModel.Military.Controls
{
	using System.Collections.Generic;

	using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.Hospital;

	public class HospitalActionsParams
	{
		public Dictionary<int, HospitalTroopParams> LossesRes;

		public Dictionary<int, HospitalTroopParams> LossesMoney;
	}
}
