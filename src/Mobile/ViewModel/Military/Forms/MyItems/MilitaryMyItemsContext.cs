/*
 * Supplies military-specific sector, active and resource tab contexts to the shared extended
 * my-items context. It also hooks effect changes so that the tabs are rebuilt whenever the user's
 * effects change.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.MyItems;
using Assets.Mobile.ViewModel.Military.Forms.BlackMarket;

namespace Assets.Mobile.ViewModel.Military.Forms.MyItems
{
    internal class MilitaryMyItemsContext : MyItemsExtendedContext
    {
        #region Protected Methods

        protected override void Initialize(UserReadGuard user)
        {
            // Effect changes trigger RefreshTabsContext in addition to whatever the base
            // initialization subscribes to. The subscription is made before base setup runs.
            user.Effect.OnEffectsChanged.Subscribe(RefreshTabsContext, null);
            base.Initialize(user);
        }

        protected override ITabContext<Categories> CreateSectorTab()
        {
            // Each factory method returns a new tab context per call, so no tab instance is shared
            // between calls.
            return new MilitarySectorItemsTabContext();
        }
        protected override ITabContext<Categories> CreateActiveTab()
        {
            return new MilitaryActiveItemsTabContext();
        }

        protected override ITabContext<Categories> CreateResourcesTab()
        {
            return new MilitaryResourcesItemsTabContext();
        }

        #endregion
    }
}
