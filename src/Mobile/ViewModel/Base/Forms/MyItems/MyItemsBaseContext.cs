/*
 * Builds the my-items form: a root tab strip with one tab per FormTab value, each made by an
 * abstract factory that the subclass implements. Initialize updates every tab's item count at once
 * and again on each black-market ItemsChanged notification. Refresh selects the tab holding the
 * category saved in State and falls back to the first tab's category. When the user changes tabs,
 * the chosen category is written back into State so the next refresh restores it.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.MyItems
{
    using BlackMarket;
    using Core.Model.Gameplay;
    using Core.ViewModel.Common.Contextes;
    using Core.ViewModel.Common.Contextes.Core;
    using Core.ViewModel.Common.Contextes.Tabs;
    using System;

    public abstract class MyItemsBaseContext: FormContext<MyItemsBaseContext.State>
    {
        public enum FormTab
        {
            Active,
            Units,
            Sector,
            Resources,
            Misc
        }

        public class State
        {
            public Categories Category;

            public State() : this(Categories.ActiveItems)
            {
            }

            public State(Categories category)
            {
                Category = category;
            }
        }

        public readonly RootTabsContext<Categories> RootTabs;

        protected abstract ITabContext<Categories> CreateMiscTab();

        protected abstract ITabContext<Categories> CreateUnitsTab();

        protected abstract ITabContext<Categories> CreateSectorTab();

        protected abstract ITabContext<Categories> CreateActiveTab();

        protected abstract ITabContext<Categories> CreateResourcesTab();

        /// <summary>
        /// Tabs are created in enum order (Active, Units, Sector, Resources, Misc) inside the base
        /// constructor. A subclass's factory methods therefore run before that subclass's
        /// constructor body and must not depend on anything it sets.
        /// </summary>
        protected MyItemsBaseContext()
        {
            var tabsValues = (FormTab[])Enum.GetValues(typeof(FormTab));

            var tabs = new ITabContext<Categories>[tabsValues.Length];
            for(int i = 0; i< tabsValues.Length; ++i)
            {
                tabs[i] = GetTabContext(tabsValues[i]);
            }

            RootTabs = new RootTabsContext<Categories>(RootTabsBaseContext.TabsType.Simple, tabs);
            RootTabs.DataChangedByUser += OnCategoryChange;
        }

        protected override void Initialize(UserReadGuard user)
        {
            user.BlackMarket.ItemsChanged.Subscribe(RefreshTabsContext);
            RefreshTabsContext(user);
        }

        protected void RefreshTabsContext(UserReadGuard user)
        {
            if (RootTabs == null)
                return;

            foreach(var tab in RootTabs.Tabs)
            {
                // Tabs that do not implement IMyItemsTabContext are skipped. For the others,
                // Update recomputes ItemsCount.
                var myItemsTab = tab as IMyItemsTabContext<Categories>;
                if (myItemsTab != null)
                    myItemsTab.Update(user);
            }
        }

        protected override void Refresh(UserReadGuard user)
        {
            CheckEmptyState();
            // If no tab's links contain the saved category, TrySetData returns false and the
            // default category is tried instead. The result of that second attempt is not checked.
            if (!RootTabs.TrySetData(CurrentState.Category))
                RootTabs.TrySetData(GetDefaultCategory());
        }

        protected ITabContext<Categories> GetTabContext(FormTab category)
        {
             switch (category)
            {
                case FormTab.Misc:
                    return CreateMiscTab();
                case FormTab.Units:
                    return CreateUnitsTab();
                case FormTab.Sector:
                    return CreateSectorTab();
                case FormTab.Active:
                    return CreateActiveTab();
                case FormTab.Resources:
                    return CreateResourcesTab();
            }
            // Reached only for a FormTab value with no case, which would leave a null entry in the
            // tab array.
            return null;
        }

        private Categories GetDefaultCategory()
        {
            var tabsValues = (FormTab[])Enum.GetValues(typeof(FormTab));
            // Returns the Data of the first non-null tab, checking at most as many tabs as FormTab
            // has values. With the Active tab present, this is the Active tab's current category.
            for (int i = tabsValues.Length, j = 0; j<i; ++j)
          {
              var x = RootTabs.Tabs[j] as ITabContext<Categories>;
              if (x != null)
              {
                  return x.Data;
              }
          }
            return Categories.ActiveItems;
        }

        private void OnCategoryChange(Categories category)
        {
            // Saving the category lets the next Refresh reselect the tab the user picked.
            CurrentState.Category = category;
        }
    }
}
