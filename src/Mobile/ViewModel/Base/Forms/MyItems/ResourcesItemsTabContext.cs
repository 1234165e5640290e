/*
 * Fills the resources tab of the my-items form with four lists of black-market items: crystal
 * packs, resource boosts, resource kits and construction-item kits. FillData asks
 * BlackMarketItemsProvider for item parameters through small helper methods and passes each
 * sequence to a list's setter, whose type argument picks the item context used for that list. Both
 * kit lists go through the same helper and differ only in the resource types asked for.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.ResourceItems;

namespace Assets.Mobile.ViewModel.Base.Forms.MyItems
{
    public class ResourcesItemsTabContext : MyItemsBaseTabContext
    {
        public readonly ContextList<BlackMarketItemBaseContext> CrystalsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> ConstructionItemsPacksCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> ResourcesPacksCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> ResourcesBoostsCollection = new ContextList<BlackMarketItemBaseContext>();

        public ResourcesItemsTabContext(params MultiTabContext<Categories>.GroupLink[] links)
            : base(links)
        {

        }

        protected override void FillData(UserReadGuard user)
        {
            // Crystal packs use the same context type as the resource kits below.
            CrystalsCollection
                .GetSetter(GetCrystalItems(user))
                .Set<BlackMarketResourcesItemsContext>();

            ResourcesBoostsCollection
                .GetSetter(GetResourcesBoostsList(user))
                .Set<BlackMarketResourceBoostContext>();

            ResourcesPacksCollection
                .GetSetter(GetResourceKitItems(user))
                .Set<BlackMarketResourcesItemsContext>();

            // Construction items get their own list and context type, so they are left out of the
            // resource types in GetResourceKitItems.
            ConstructionItemsPacksCollection
                .GetSetter(CreateResKitCollection(user, ResourceTypeId.ConstructionItems))
                .Set<BlackMarketConstructionItemsContext>();
        }

        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetCrystalItems(UserReadGuard user) =>
            BlackMarketItemsProvider.GetCrystalPackItem(user);

        /// <summary>
        /// Only items the user already owns are listed, unlike the crystal and kit calls here,
        /// which pass no state argument to the provider.
        /// </summary>
        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetResourcesBoostsList(UserReadGuard user) =>
            BlackMarketItemsProvider.GetResourceAccelerationItems(user, BlackMarketItemsProvider.State.OwnItemsOnly);

        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetResourceKitItems(UserReadGuard user) =>
            CreateResKitCollection(user,
                ResourceTypeId.Uranium,
                ResourceTypeId.Titanite,
                ResourceTypeId.Money,
                ResourceTypeId.Biochips);

        /// <summary>
        /// The params array lets callers name any number of resource types; the array is handed to
        /// the provider as it is.
        /// </summary>
        protected IEnumerable<BlackMarketItemBaseContext.Parameters> CreateResKitCollection(UserReadGuard user, params ResourceTypeId[] resTypes) =>
           BlackMarketItemsProvider.GetResourceKitCollection(user, resTypes);
    }
}
