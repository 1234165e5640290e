/*
 * Fills one display context per resource kind from a resources model and marks each one as enough
 * or not enough from a matching model of missing amounts. Both Set overloads first call
 * SetResources for the base amounts. Set without a user then zeroes the four extra kinds, while
 * Set with a user fills them from additional resources and the user's black market. IsVisible and
 * IsHideEmpty work over one cached list of all twelve contexts, so the hide switch reaches every
 * context.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.ViewModel.Common.Contextes;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class ResourcesContext:SimpleContext
    {
        /// <summary>
        /// Twelve contexts, all built with the same true argument; they are readonly, so views keep
        /// binding to the same instances for the life of this context.
        /// </summary>
        public readonly ResourceContext Money = new ResourceContext(true);
        public readonly ResourceContext Uranium = new ResourceContext(true);
        public readonly ResourceContext Titanite = new ResourceContext(true);
        public readonly ResourceContext GoldMoney = new ResourceContext(true);
        public readonly ResourceContext ProtoCrystals = new ResourceContext(true);
        public readonly ResourceContext SkillPoints = new ResourceContext(true);
        public readonly ResourceContext Biochips = new ResourceContext(true);
        public readonly ResourceContext ConstructionBlocks = new ResourceContext(true);
        public readonly ResourceContext ConstructionItems = new ResourceContext(true);
        public readonly ResourceContext UpgradeBuilding = new ResourceContext(true);
        public readonly ResourceContext UpgradeTechnology1 = new ResourceContext(true);
        public readonly ResourceContext UpgradeTechnology2 = new ResourceContext(true);

        /// <summary>
        /// Built on the first read of ResourcesList and reused after that; it holds the field
        /// instances above in their declared order.
        /// </summary>
        private List<ResourceContext> _resources;

        /// <summary>
        /// Creates the list only when the cache is empty, so every later read returns the same
        /// list.
        /// </summary>
        private IEnumerable<ResourceContext> ResourcesList =>
            _resources ?? (_resources = new List<ResourceContext>
            {
                Money,
                Uranium,
                Titanite,
                GoldMoney,
                ProtoCrystals,
                SkillPoints,
                Biochips,
                ConstructionBlocks,
                ConstructionItems,
                UpgradeBuilding,
                UpgradeTechnology1,
                UpgradeTechnology2
            });

        /// <summary>
        /// Keeps exactly what the last SetResources call received, including null; the empty model
        /// that stands in for null is not stored here.
        /// </summary>
        public Core.Model.Gameplay.Common.Resources Resources;

        private bool _isHideEmpty = true;
        public bool IsVisible
        {
            // True when at least one of the twelve contexts is visible, and false when none is.
            get { return ResourcesList.Any(x => x.IsVisible); }
        }

        public bool IsHideEmpty
        {
            get { return _isHideEmpty; }
            // The value is stored and then pushed to every context in the list, so the contexts
            // follow this switch.
            set
            {
                _isHideEmpty = value;
                foreach (var res in ResourcesList)
                    res.IsHideEmpty = value;
            }
        }

        /// <summary>
        /// Sets the base resources and then zeroes construction blocks and the three upgrade items,
        /// so amounts left over from an earlier call with additional resources are cleared.
        /// </summary>
        public void Set(Core.Model.Gameplay.Common.Resources resources, string postValue = "", Core.Model.Gameplay.Common.Resources missingResources = null,
            int skillPoints = 0)
        {
            SetResources(resources, postValue, missingResources, skillPoints);
            ClearAdditionalResources();
        }

        /// <summary>
        /// Sets the base resources, then fills or clears the four extra kinds depending on whether
        /// additionalResources is null; user is read only when it is not null.
        /// </summary>
        public void Set(Core.Model.Gameplay.UserReadGuard user, Core.Model.Gameplay.Common.Resources resources, string postValue = "", Core.Model.Gameplay.Common.Resources missingResources = null,
            int skillPoints = 0, AdditionalResources additionalResources = null, AdditionalResources missingAdditionalResources = null)
        {
            SetResources(resources, postValue, missingResources, skillPoints);
            SetAdditionalResources(user, additionalResources, missingAdditionalResources, postValue);            
        }

        /// <summary>
        /// Updates only the construction block context and leaves all other contexts as they are.
        /// </summary>
        public void SetConstructionBlocks(double quantity, bool isEnough, string postValue = "")
        {
            ConstructionBlocks.SetValue(quantity, postValue, isEnough);
        }

        private void SetResources(Core.Model.Gameplay.Common.Resources resources, string postValue = "",
            Core.Model.Gameplay.Common.Resources missingResources = null, int skillPoints = 0)
        {
            Resources = resources;
            // A null model is replaced here only for reading below, so every amount then comes
            // from a default-constructed Resources.
            if (resources == null)
            {
                resources = new Core.Model.Gameplay.Common.Resources();
            }
            // The flag is true when missingResources was passed; otherwise an empty model stands
            // in, so the checks below can read it without a null test.
            var isMissingResourcesUndefined = missingResources != null;
            if (!isMissingResourcesUndefined)
            {
                missingResources = new Core.Model.Gameplay.Common.Resources();
            }

            // A resource counts as enough when its missing amount is zero or less: a missing Money
            // of 50 gives false, and 0 gives true.
            Money.SetValue(resources.Money, postValue, missingResources.Money <= 0);
            Uranium.SetValue(resources.Uranium, postValue, missingResources.Uranium <= 0);
            Titanite.SetValue(resources.Titanite, postValue, missingResources.Titanite <= 0);
            GoldMoney.SetValue(resources.GoldMoney, postValue, missingResources.GoldMoney <= 0);
            Biochips.SetValue(resources.Biochips, postValue, missingResources.Biochips <= 0);
            // The ProtoCrystals context is fed from the model's BlackCrystals fields.
            ProtoCrystals.SetValue(resources.BlackCrystals, postValue, missingResources.BlackCrystals <= 0);
            ConstructionItems.SetValue(resources.ConstructionItems, postValue, missingResources.ConstructionItems <= 0);
            // Skill points come from the parameter, not from the model, and are always marked as
            // enough; the four extra kinds are not touched here.
            SkillPoints.SetValue(skillPoints, postValue, true);
        }

        private void SetAdditionalResources(Core.Model.Gameplay.UserReadGuard user,
            AdditionalResources additionalResources, AdditionalResources missingAdditionalResources, string postValue = "")
        {
            // Without additional resources the four extra contexts are zeroed and the black market
            // is not read.
            if (additionalResources == null)
            {
                ClearAdditionalResources();
                return;
            }
            // Construction blocks count as enough when no missing model was given, or when its
            // block count is zero or less.
            var isConstBlocksEnough = missingAdditionalResources == null || missingAdditionalResources.ConstructionBlocks <= 0;
            ConstructionBlocks.SetValue(additionalResources.ConstructionBlocks, postValue, isConstBlocksEnough);
            // For the three upgrade items, enough is taken from user.BlackMarket.HasPackItems for
            // the matching pack type and the required amount; missingAdditionalResources is not
            // used for them.
            UpgradeBuilding.SetValue(additionalResources.UpgradeBuilding, postValue, user.BlackMarket.HasPackItems(Core.Model.Gameplay.Shop.BlackMarket.Data.BlackMarketPackType.UpgradeBuilding, additionalResources.UpgradeBuilding));
            UpgradeTechnology1.SetValue(additionalResources.UpgradeTechnology1, postValue, user.BlackMarket.HasPackItems(Core.Model.Gameplay.Shop.BlackMarket.Data.BlackMarketPackType.UpgradeTechnology1, additionalResources.UpgradeTechnology1));
            UpgradeTechnology2.SetValue(additionalResources.UpgradeTechnology2, postValue, user.BlackMarket.HasPackItems(Core.Model.Gameplay.Shop.BlackMarket.Data.BlackMarketPackType.UpgradeTechnology2, additionalResources.UpgradeTechnology2));
        }

        private void ClearAdditionalResources()
        {
            // Each extra kind gets a zero amount, an empty suffix and the not-enough flag.
            ConstructionBlocks.SetValue(0d, string.Empty, false);
            UpgradeBuilding.SetValue(0d, string.Empty, false);
            UpgradeTechnology1.SetValue(0d, string.Empty, false);
            UpgradeTechnology2.SetValue(0d, string.Empty, false);
        }
    }
}
