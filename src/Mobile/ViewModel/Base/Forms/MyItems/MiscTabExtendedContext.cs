/*
 * Provides the concrete misc tab: a single group link of ten categories, plus an extra list of
 * tower boost items. FillData runs the base fill first, then binds construction boosts with the
 * extended boost context, binds inventory keys again and fills EmitterBoostItemsCollection.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.MyItems
{
    using Core.Model.Gameplay;
    using Core.Model.Gameplay.Common;
    using Core.ViewModel.Common.Contextes.Core;
    using BlackMarket;
    using BlackMarket.BoostItems;
    using BlackMarket.MiscItems;

    class MiscTabExtendedContext : MiscItemsTabContext
    {
        public readonly ContextList<BlackMarketBoostItemContext> EmitterBoostItemsCollection = new ContextList<BlackMarketBoostItemContext>();

        public MiscTabExtendedContext()
            : base(GetGroupLink())
        {
        }

        /// <summary>
        /// The tab's one group link; the my-items button counts the owned items through it.
        /// </summary>
        public static GroupLink GetGroupLink()
        {
            // Category order here is group order. TrySetData and GetDefaultVisibleGroup return
            // positions in this list, so MissionChest is group 0 and ActiveTemporyResearcher is
            // group 9.
            return new GroupLink(Categories.MissionChest,
                                 Categories.ResetDailyItem,
                                 Categories.VipActivators,
                                 Categories.VipPoints,
                                 Categories.InventoryKeys,
                                 Categories.GemChests,
                                 Categories.GemRemovals,
                                 Categories.VipItems,
                                 Categories.Boosts,
        Categories.ActiveTemporyResearcher);
        }

        protected override void FillData(UserReadGuard user)
        {
            // The base fill runs first. For InventoryKeys, which both methods fill, the binding
            // below is therefore the one left in place.
            base.FillData(user);
            ConstructionBoostsCollection.GetSetter(GetBoostsList(user)).Set<BlackMarketBoostItemExtendedContext>();

            InventoryKeys.GetSetter(BlackMarketItemsProvider.GetInventoryKeyItems(user, BlackMarketItemsProvider.State.OwnItemsOnly))
           .Set<BlackMarketInventoryKeyContext>();

            EmitterBoostItemsCollection.GetSetter(BlackMarketItemsProvider.GetTowerBoostItems(user, BlackMarketItemsProvider.State.OwnItemsOnly)).Set<BlackMarketBoostItemContext>();
        }
    }
}
