/*
 * Acts as a factory for the Stormfall My Items form: each override returns the tab context the
 * base form asks for. The misc, units, sector and resources tabs use Stormfall-specific contexts.
 */
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.MyItems;

namespace Assets.Mobile.ViewModel.Stormfall.Forms.MyItems
{
    public class StormfallMyItemsContext : MyItemsBaseContext
    {
        protected override ITabContext<Categories> CreateMiscTab()
        {
            return new StormfallMiscTabContext();
        }

        protected override ITabContext<Categories> CreateUnitsTab()
        {
            return new StormfallUnitsTabContext();
        }

        protected override ITabContext<Categories> CreateSectorTab()
        {
            return new StormfallSectorItemsTabContext();
        }

        protected override ITabContext<Categories> CreateActiveTab()
        {
            // The active tab uses the shared ActiveItemsTabContext rather than a Stormfall
            // subclass.
            return new ActiveItemsTabContext();
        }

        protected override ITabContext<Categories> CreateResourcesTab()
        {
            return new StormfallResourcesItemsTabContext();
        }
    }
}
