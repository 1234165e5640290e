/*
 * Defines the Stormfall sector items tab as one group of teleport, auto-hide, new location and
 * sector item categories.
 */
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.MyItems;

namespace Assets.Mobile.ViewModel.Stormfall.Forms.MyItems
{
    public class StormfallSectorItemsTabContext : SectorItemsTabContext
    {
        public StormfallSectorItemsTabContext()
            : base(new GroupLink(Categories.Teleports, Categories.UnitsAutoHideItem,
                                 Categories.NewLocationsItem, Categories.SectorItems)) { }
    }
}
