/*
 * Black market form for the military variant. Each Create method supplies the military version of
 * one tab: items, black crystals, troops, hospital and resources. When the root tab index changes
 * to 2, the hospital tab at that position is reset.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Military.Forms.Hospital;

namespace Assets.Mobile.ViewModel.Military.Forms.BlackMarket
{
    public class MilitaryBlackMarketContext : BlackMarketExtendedContext
    {
        public MilitaryBlackMarketContext()
        {
            
        }

        protected override void OnTabIndexChange()
        {
            switch (RootTabs.Tabs.Index)
            {
                // Position 2 is expected to hold the hospital tab; the as-cast with ?. makes this
                // a no-op if another tab type sits there.
                case 2:
                    (RootTabs.Tabs[RootTabs.Tabs.Index] as MilitaryHospitalTabContext)?.Reset();
                    break;
            }
        }

        protected override BlackMarketBaseContext.IBMTabContext CreateItemsTab()
        {
            return new MilitaryItemsTabContext();
        }

        protected override BlackMarketBaseContext.IBMTabContext CreateProtoCrystalsTab()
        {
            return new MilitaryBlackCrystalsContext();
        }

        protected override BlackMarketBaseContext.IBMTabContext CreateTroopslTab()
        {
            return new MilitaryBlackMarketTroopsContext();
        }

        protected override BlackMarketBaseContext.IBMTabContext CreateHospitalTab()
        {
            return new MilitaryHospitalTabContext();
        }

        protected override BlackMarketBaseContext.IBMTabContext CreateResourcesTab()
        {
            return new MilitaryResourcesTabContext();
        }
    }
}
