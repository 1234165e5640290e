/*
 * Fills the sector tab of the my-items form with the user's owned teleports, alliance-city
 * teleports, extra raid locations, shields and auto-hide items, each list taken from
 * BlackMarketItemsProvider limited to owned items. FillData fills every list through its setter,
 * then derives ShowTeleportItems from the two teleport lists, so that flag has to be computed
 * after both are filled. Auto-hide filling goes through a virtual method that subclasses can
 * replace.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.ForArmy;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.MiscItems;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.Shield;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.Teleport;

namespace Assets.Mobile.ViewModel.Base.Forms.MyItems
{
    public class SectorItemsTabContext : MyItemsBaseTabContext
    {
        public readonly ContextList<BlackMarketItemBaseContext> TeleportItemsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> AutoHideItemsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> AdditionalRaidLocationsItems = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> AllianceCityTeleportItems = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> ShieldItems = new ContextList<BlackMarketItemBaseContext>();

        public readonly ContextList<BlackMarketItemBaseContext> TemporaryImprovements = new ContextList<BlackMarketItemBaseContext>();

        /// <summary>
        /// True when either teleport list has at least one entry; set at the end of FillData.
        /// </summary>
        public readonly BoolProperty ShowTeleportItems = new BoolProperty();

        public SectorItemsTabContext(params MultiTabContext<Categories>.GroupLink[] links)
            : base(links)
        {
        }

        protected override void FillData(UserReadGuard user)
        {
            AdditionalRaidLocationsItems
                .GetSetter(BlackMarketItemsProvider
                    .GetAdditionalRaidLocationsItems(user, BlackMarketItemsProvider.State.OwnItemsOnly))
                .Set<BlackMarketAdditionalRobberyItemContext>();

            TeleportItemsCollection
                .GetSetter(GetTeleportsList(user))
                .Set<BlackMarketTeleportItemContext>();

            AllianceCityTeleportItems
                .GetSetter(BlackMarketItemsProvider
                    .GetAllianceCityTeleportItems(user, BlackMarketItemsProvider.State.OwnItemsOnly))
                .Set<BlackMarketAllianceCityTeleportItemContext>();

            ShieldItems
                .GetSetter(BlackMarketItemsProvider
                    .GetShieldItems(user, BlackMarketItemsProvider.State.OwnItemsOnly))
                .Set<BlackMarketShieldItemContext>();

            // Virtual hook: a subclass may fill the auto-hide list differently or not at all.
            SetAutoHideItems(user);

            // Sums both teleport counts, so zero regular teleports and two alliance-city teleports
            // still give true; only both lists empty gives false.
            ShowTeleportItems.Set((AllianceCityTeleportItems.Count + TeleportItemsCollection.Count) > 0);
        }

        protected virtual void SetAutoHideItems(UserReadGuard user)
        {
            AutoHideItemsCollection
                .GetSetter(GetAutoHideItems(user))
                .Set<BlackMarketAutoHideItemContext>();
        }


        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetAutoHideItems(UserReadGuard user)=>
            BlackMarketItemsProvider.GetAutoHideItems(user, BlackMarketItemsProvider.State.OwnItemsOnly);

        /// <summary>
        /// Sorts ascending by one mixed key: an unpriced item uses its Id, a priced one the value
        /// GetAny returns from its price for this user. So an unpriced item with Id 5 comes after a
        /// priced item whose key is 3, and the two kinds interleave rather than form separate
        /// groups.
        /// </summary>
        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetTeleportsList(UserReadGuard user) =>
            BlackMarketItemsProvider.GetTeleportItems(user, BlackMarketItemsProvider.State.OwnItemsOnly).OrderBy(parameters =>
                !parameters.Item.HasPrice ? (double) parameters.Item.Id : parameters.Item.GetPrice(user).GetAny());
    }
}
