/*
 * Base context for the units tab of the my-items form: it holds lists of owned consumption boosts,
 * cancel-unit items, power-increase items and troop-sending boosts, plus a visibility flag for the
 * army group. FillData fills the first three lists from BlackMarketItemsProvider and then sets the
 * flag. The troop-sending list and its getter are declared here, but the list is filled only by a
 * subclass.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.BoostItems;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.ForArmy;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.ResourceItems;

namespace Assets.Mobile.ViewModel.Base.Forms.MyItems
{
    public class UnitsItemsTabContext : MyItemsBaseTabContext
    {
        public readonly ContextList<BlackMarketItemBaseContext> ConsumptionBoostsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> SendingTroopsBoostItemsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> CancelUnitItemsCollection = new ContextList<BlackMarketItemBaseContext>();
        public readonly ContextList<BlackMarketItemBaseContext> IncreasePowerItems = new ContextList<BlackMarketItemBaseContext>();
        public readonly BoolProperty ForArmyGroupVisibility = new BoolProperty();

        /// <summary>
        /// Protected, so the tab is created only through a subclass, which supplies its group
        /// links.
        /// </summary>
        protected UnitsItemsTabContext(params MultiTabContext<Categories>.GroupLink[] links)
            : base(links)
        {

        }

        protected override void FillData(UserReadGuard user)
        {
            ConsumptionBoostsCollection
                .GetSetter(GetConsumptionBoostsList(user))
                .Set<BlackMarketConsumptionBoostItemContext>();

            CancelUnitItemsCollection
                .GetSetter(GetCancelUnitItemsList(user))
                .Set<BlackMarketCancelUnitItem>();

            IncreasePowerItems
                .GetSetter(GetIncreasePowerItems(user))
                .Set<BlackMarketIncreasePowerItemContext>();


            // The army group is shown only when at least one cancel-unit item exists; the other
            // lists do not affect it, and this line must follow the fill of
            // CancelUnitItemsCollection above.
            ForArmyGroupVisibility.Set(CancelUnitItemsCollection.Count > 0);
        }

        /// <summary>
        /// Virtual so a subclass can choose a different item set; this version asks for owned
        /// effect items filtered to the ids from GetIncreasePowerIds.
        /// </summary>
        protected virtual IEnumerable<BlackMarketItemBaseContext.Parameters> GetIncreasePowerItems(UserReadGuard user) =>
            BlackMarketItemsProvider.GetEffectItems(user, 
                BlackMarketItemsProvider.State.OwnItemsOnly,
                null,
                true, 
                BlackMarketItemsProvider.GetIncreasePowerIds());

        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetConsumptionBoostsList(UserReadGuard user) =>
            BlackMarketItemsProvider.GetConsumptionBoostItems(user, BlackMarketItemsProvider.State.OwnItemsOnly);

        /// <summary>
        /// Not called by FillData here; UnitsTabExtendedContext uses it to fill
        /// SendingTroopsBoostItemsCollection.
        /// </summary>
        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetBoostsSendingTroopsList(UserReadGuard user) =>
           BlackMarketItemsProvider.GetSendTroopsBoostItems(user, BlackMarketItemsProvider.State.OwnItemsOnly);

        protected IEnumerable<BlackMarketItemBaseContext.Parameters> GetCancelUnitItemsList(UserReadGuard user) =>
            BlackMarketItemsProvider.GetCancelUnitItems(user, BlackMarketItemsProvider.State.OwnItemsOnly);
    }
}
