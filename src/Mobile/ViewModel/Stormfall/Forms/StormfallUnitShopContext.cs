/*
 * Builds the Stormfall unit shop form: each tab the base requests gets a plain UnitShopTabContext
 * for that tab.
 */
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.UnitShop;

namespace Assets.Mobile.ViewModel.Stormfall.Forms
{
    public class StormfallUnitShopContext : UnitShopBaseContext
    {
        protected override ITabContext<Tab> CreateUnitShopTabContext(Tab tab)
        {
            return new UnitShopTabContext(tab);
        }
    }
}
