/*
 * Sets up the Stormfall black market resources tab with three category groups in this order:
 * resource kits, resource acceleration, then special and construction items.
 */
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;

namespace Assets.Mobile.ViewModel.Stormfall.Forms.BlackMarket
{
    public class StormfallBlackMarketResourcesContext : BlackMarketResourcesContext
    {
        public StormfallBlackMarketResourcesContext() :
            base(new GroupLink(Categories.UraniumKits, Categories.TitaniteKits, Categories.MoneyKits),
                 new GroupLink(Categories.ResourceAcceleration),
                 new GroupLink(Categories.SpecialItems, Categories.ConstructionItems, Categories.ConstructionBlocks))
        {}
    }
}
