/*
 * Unit shop form whose category tabs are UnitShopExtendedTabContext instances built for each tab.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.UnitShop
{
	public class UnitShopExtendedContext : UnitShopBaseContext 
	{
		protected override Core.ViewModel.Common.Contextes.Tabs.ITabContext<Tab> CreateUnitShopTabContext(Tab tab)
		{
			return new UnitShopExtendedTabContext(tab);
		}
	}
}
