/*
 * Fills the owned-items lists of the misc tab of the my-items form. FillData, called from the base
 * tab's sealed Refresh, pulls each list from BlackMarketItemsProvider limited to owned items and
 * binds it to an item context type through GetSetter(...).Set<T>(). ConstructionBoostsCollection
 * is declared here but FillData does not fill it; a subclass fills it from GetBoostsList, as
 * MiscTabExtendedContext does. The subclass also chooses how categories are grouped into links,
 * through the constructor.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.MyItems
{
    using BlackMarket;
    using BlackMarket.GemChestRemoval;
    using BlackMarket.MiscItems;
    using BlackMarket.OwnItems;
    using BlackMarket.ResourceItems;
    using BlackMarket.VIPItems;
    using Core.Model.Gameplay;
    using Core.Model.Gameplay.Common;
    using Core.ViewModel.Common.Contextes.Core;
    using System.Collections.Generic;
    using System.Linq;

    public abstract class MiscItemsTabContext : MyItemsBaseTabContext
    {
        /// <summary>
        /// Each list is readonly and created once, and FillData replaces only its contents through
        /// GetSetter, so anything holding one of these fields keeps the same list across refreshes.
        /// </summary>
        public readonly ContextList<BlackMarketItemBaseContext> BlueLightItemsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> VipItemsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> VipActivatorsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> VipPointsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> ConstructionBlocksCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> MissionChests = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> GemChestsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> GemRemovalsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> ConstructionBoostsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> ResetDailyCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> InventoryKeys = new ContextList<BlackMarketItemBaseContext>();

        /// <summary>
        /// The links go straight to MyItemsBaseTabContext, which sums item counts over them and
        /// uses them in TrySetData to find the tab index and visible group for a category.
        /// </summary>
        protected MiscItemsTabContext(params GroupLink[] links) : base(links)
        {
        }

        protected override void FillData(UserReadGuard user)
        {
            // Mission chests are the only source in this method whose provider call also gets this
            // context's MarkAsDirty.
            MissionChests.GetSetter(GetMissionChests(user))
                .Set<BlackMarketChestItemContext>();

            BlueLightItemsCollection.GetSetter(GetBluelightItems(user))
            .Set<BlackMarketBlueLightItem>();

            GemRemovalsCollection.GetSetter(BlackMarketItemsProvider.GetGemRemovalItems(user, BlackMarketItemsProvider.State.OwnItemsOnly, true))
                .Set<BlackMarketGemChestRemovalItemContext>();

            GemChestsCollection.GetSetter(BlackMarketItemsProvider.GetGemChestItems(user, BlackMarketItemsProvider.State.OwnItemsOnly))
                .Set<BlackMarketGemChestRemovalItemContext>();
            
            // Vip items and skill-discard items share one list. Union keeps the first of any
            // entries that the Parameters type treats as equal, and both kinds are bound with
            // BlackMarketVipItemContext.
            VipItemsCollection.GetSetter(BlackMarketItemsProvider.GetVipItems(user, BlackMarketItemsProvider.State.OwnItemsOnly).Union(BlackMarketItemsProvider.GetSkillDiscardItems(user, BlackMarketItemsProvider.State.OwnItemsOnly, false)))
            .Set<BlackMarketVipItemContext>();

            VipActivatorsCollection.GetSetter(BlackMarketItemsProvider.GetVipActivators(user, BlackMarketItemsProvider.State.OwnItemsOnly))
                .Set<BlackMarketVipItemContext>();

            VipPointsCollection.GetSetter(BlackMarketItemsProvider.GetVipPoints(user, BlackMarketItemsProvider.State.OwnItemsOnly))
           .Set<BlackMarketVipItemContext>();

            ConstructionBlocksCollection.GetSetter(BlackMarketItemsProvider.GetConstructionBlocksItems(user, BlackMarketItemsProvider.State.OwnItemsOnly))
                .Set<BlackMarketConstructionBlocksContext>();

            // Reset-daily items are requested with ResourceTypeId.GoldMoney as the resource
            // argument.
            ResetDailyCollection.GetSetter(BlackMarketItemsProvider.GetResetDailyItems(user, BlackMarketItemsProvider.State.OwnItemsOnly, ResourceTypeId.GoldMoney))
                .Set<BlackMarketResetDailyItemContext>();

            InventoryKeys.GetSetter(BlackMarketItemsProvider.GetInventoryKeyItems(user, BlackMarketItemsProvider.State.OwnItemsOnly))
                .Set<BlackMarketInventoryKeyContext>();
        }

        /// <summary>
        /// FillData in this class does not call this. It supplies the owned construction items that
        /// a subclass binds into ConstructionBoostsCollection.
        /// </summary>
        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetBoostsList(UserReadGuard user)
        {
            return BlackMarketItemsProvider.GetConstructionItems(user, BlackMarketItemsProvider.State.OwnItemsOnly);
        }

        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetMissionChests(UserReadGuard user)
        {
            return BlackMarketItemsProvider.GetMissionChests(user, MarkAsDirty);
        }

        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetBluelightItems(UserReadGuard user)
        {
          return  BlackMarketItemsProvider.GetBlueLightItems(user);
        }
    }
}
