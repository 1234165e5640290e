/*
 * Base form context for a unit shop with one tab per Tab value: subclasses supply the unit
 * category tabs, and the queue tab defaults to UnitShopQueueTabContext. The selected tab lives in
 * the form's State. User tab switches write it back and each Refresh reselects it, so the form
 * reopens on the last chosen tab.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Tabs;

namespace Assets.Mobile.ViewModel.Base.Forms.UnitShop
{
    public abstract class UnitShopBaseContext : FormContext<UnitShopBaseContext.State>
    {
        public enum Tab
        {
            Infantry,
            Armoured,
            Artillery,
            Aerospace,
            Queue
        }

        public readonly RootTabsContext<Tab> RootTabs;

        /// <summary>
        /// Store selected tab state
        /// </summary>
		public class State
        {
            public Tab TabToOpen;
            /// <summary>
            /// The default state opens the Infantry tab.
            /// </summary>
            public State() : this(Tab.Infantry)
            {
            }

            public State(Tab tabToOpen)
            {
                this.TabToOpen = tabToOpen;
            }
        }
        /// <summary>
        /// Required to create necessary tab context class instance
        /// </summary>
        protected abstract ITabContext<Tab> CreateUnitShopTabContext(Tab tab);

        /// <summary>
        /// Builds the tab contexts in enum declaration order, so the order of the Tab members sets
        /// the order of the tabs. GetTabContext calls abstract and virtual factories from this base
        /// constructor, so overrides run before the subclass constructor body and must not depend
        /// on it.
        /// </summary>
        protected UnitShopBaseContext()
        {
            var tabArray = (Tab[])System.Enum.GetValues(typeof(Tab));
            var tabContexts = new ITabContext<Tab>[tabArray.Length];
            for (int index = 0; index < tabArray.Length; index++)
            {
                tabContexts[index] = this.GetTabContext(tabArray[index]);
            }
            this.RootTabs = new RootTabsContext<Tab>(RootTabsBaseContext.TabsType.Simple, tabContexts);
            this.RootTabs.DataChangedByUser += this.OnCategoryChange;
        }

        protected override void Initialize(UserReadGuard user)
        {
            this.CheckEmptyState();
			this.HelpText.Set("helperWizard-descriptions-unitShopForm");
            this.TitleText.SetLocalizedValue("forms-unitShop-headerTitle");
        }

        protected override void Refresh(UserReadGuard user)
        {
            // Static data is required only while the app model is active; otherwise Refresh
            // continues without it.
            if (AppModel.IsActive && StaticData.Current == null)
            {
                throw new System.InvalidOperationException("Cannot init UntiShop without StaticData");
            }

            this.RootTabs.TrySetData(this.CurrentState.TabToOpen);
        }

        protected void OnCategoryChange(Tab tab)
        {
            this.CurrentState.TabToOpen = tab;
        }

        /// <summary>
        /// Provides definite tab context instance
        /// </summary>
		protected ITabContext<Tab> GetTabContext(Tab tab)
        {
            switch (tab)
            {
                case Tab.Queue:
                    return this.CreateQueueTab();
                case Tab.Infantry:
                case Tab.Armoured:
                case Tab.Artillery:
                case Tab.Aerospace:
                    return this.CreateUnitShopTabContext(tab);
            }

            // Reached only for a value outside the declared Tab members, since all five are
            // handled above.
            return null;
        }

        protected virtual ITabContext<Tab> CreateQueueTab()
        {
            return new UnitShopQueueTabContext();
        }
    }
}
