/*
 * A hospital list row that adds a massacre info block to the base hospital row.
 */
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.Hospital {

	public class MassacreHospitalListItemContext : HospitalListItemContext {

		public readonly MassacreInfoControlContext MassacreInfo = new MassacreInfoControlContext();

	}

}
