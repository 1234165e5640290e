/*
 * Defines the Stormfall resources tab of My Items as a single group of six categories: money,
 * titanite and uranium kits, resource items, resource acceleration and construction items.
 */
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.MyItems;

namespace Assets.Mobile.ViewModel.Stormfall.Forms.MyItems
{
    public class StormfallResourcesItemsTabContext : ResourcesItemsTabContext
    {
        public StormfallResourcesItemsTabContext():
            base(new GroupLink(Categories.MoneyKits,
                               Categories.TitaniteKits, Categories.UraniumKits,
                               Categories.ResourceItems, Categories.ResourceAcceleration,
                               Categories.ConstructionItems))
        {}
    }
}
