/*
 * Supplies the tab set for the extended black market form. Every tab gets its extended or
 * dedicated context, except ProtoCrystals, which returns null and so is left out of the form.
 */
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.Hospital;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket
{
	public class BlackMarketExtendedContext : BlackMarketBaseContext
	{
		protected override IBMTabContext CreateItemsTab()
		{
			return new ItemsTabExtendedContext();
		}

		protected override IBMTabContext CreateTroopslTab()
		{
			return new BlackMarketTroopsExtendedContext();
		}

		protected override IBMTabContext CreateHospitalTab()
		{
			return new HospitalTabContext();
		}

		protected override IBMTabContext CreateProtoCrystalsTab()
		{
			return null;
		}

		protected override IBMTabContext CreateResourcesTab()
		{
			return new BlackMarketResourcesExtendedContext();
		}

		protected override IBMTabContext CreateHeroTab()
		{
			return new BlackMarketHeroContext();
		}
	}
}
