/*
 * Configures the Stormfall black market form. It supplies the concrete context for each tab the
 * base form asks for. It also keeps the help text and the header resource panel in step with the
 * selected category. Initialize and OnCategoryChange both go through SetHelperText, so the help
 * text follows both the opening category and later category switches.
 */
using Assets.Core.Model.Gameplay;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.Hospital;

namespace Assets.Mobile.ViewModel.Stormfall.Forms.BlackMarket
{
    public class StormfallBlackMarketContext : BlackMarketBaseContext
    {
        public HeaderResourcesContext ResourceContext { get; set; }

        protected override void OnTabIndexChange()
        {
            // The header panel is extended only while the category to open is ProtoCrystals, and
            // nothing happens when no header context is set.
            if (ResourceContext != null)
                ResourceContext.IsExtended.Set(CurrentState.CategoryToOpen == Categories.ProtoCrystals);
        }

        protected override IBMTabContext CreateItemsTab()
        {
            return new StormfallItemsTabContext();
        }

        protected override IBMTabContext CreateTroopslTab()
        {
            return new BlackMarketTroopsContext();
        }

        protected override IBMTabContext CreateHospitalTab()
        {
            return new HospitalTabContext();
        }

        protected override IBMTabContext CreateProtoCrystalsTab()
        {
            return new StormfallBlackCrystalsContext();
        }

        protected override IBMTabContext CreateResourcesTab()
        {
            return new StormfallBlackMarketResourcesContext();
        }

        protected override IBMTabContext CreateHeroTab()
        {
            // No hero tab context is made for this variant.
            return null;
        }

        
        protected override void Initialize(UserReadGuard user)
        {
            // Falls back to the general info text when either the category index or the current
            // state is missing.
            if (CategotyIndex != null && CurrentState != null)
                SetHelperText(CurrentState.CategoryToOpen);
            else
                HelpText.Set("controls-wizardPopup-blackMarketInfo");
        }

        protected override void OnCategoryChange(Categories category)
        {
            // Base handling runs first, then the help text is replaced for the new category.
            base.OnCategoryChange(category);
            SetHelperText(category);
        }

        private void SetHelperText(Categories category)
        {
            // Only InventoryKeys and Artefacts get the artifacts description; any other category,
            // such as Boosts, gets the general info text.
            HelpText.Set(category == Categories.InventoryKeys || category == Categories.Artefacts ? 
                         "forms-blackMarket-artifacts-description" : "controls-wizardPopup-blackMarketInfo");
        }
    }
}
