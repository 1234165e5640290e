/*
 * Builds the concrete set of tabs for the my-items form by overriding the base context's tab
 * factory methods, each returning a new tab context.
 */
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;

namespace Assets.Mobile.ViewModel.Base.Forms.MyItems
{
    class MyItemsExtendedContext : MyItemsBaseContext
    {
        public MyItemsExtendedContext()
        {
        }

        protected override ITabContext<Categories> CreateMiscTab() =>
            new MiscTabExtendedContext();

        protected override ITabContext<Categories> CreateUnitsTab() =>
            new UnitsTabExtendedContext();

        /// <summary>
        /// The sector tab gets an empty group-link array, unlike the units tab, whose link comes
        /// from its own constructor.
        /// </summary>
        protected override ITabContext<Categories> CreateSectorTab() =>
            new SectorItemsTabContext(new MultiTabContext<Categories>.GroupLink[] { });

        protected override ITabContext<Categories> CreateActiveTab() =>
            new ActiveItemsTabContext();

        protected override ITabContext<Categories> CreateResourcesTab() =>
            new ResourcesItemsTabContext(new MultiTabContext<Categories>.GroupLink[] { });
    }
}
