/*
 * Builds the Stormfall units tab of My Items from one group of army power, consumption and unit
 * travel boosts. FillData adds sending-troops boosts to the base fill behind a feature flag.
 * GetIncreasePowerItems limits power items to those the user owns.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.BoostItems;
using Assets.Mobile.ViewModel.Base.Forms.MyItems;

namespace Assets.Mobile.ViewModel.Stormfall.Forms.MyItems
{
    public class StormfallUnitsTabContext : UnitsItemsTabContext
    {
        public StormfallUnitsTabContext() : base(new GroupLink(Categories.ArmyPowerBoosts, Categories.ConsumptionBoosts, Base.Forms.BlackMarket.Categories.UnitTravelBoost))
        {
        }

        protected override void FillData(UserReadGuard user)
        {
            base.FillData(user);

            // With movement boosts disabled, the sending-troops collection is left as the base
            // fill leaves it.
            if (AppModel.Settings.Features.MovementBoostsEnabled)
            {
                SendingTroopsBoostItemsCollection.GetSetter(GetBoostsSendingTroopsList(user))
                                                 .Set<BlackMarketBoostItemContext>();
            }
        }

        protected override System.Collections.Generic.IEnumerable<BlackMarketItemBaseContext.Parameters> GetIncreasePowerItems(UserReadGuard user)
        {
            // Restricted to owned items and to the ids returned by GetIncreasePowerIds.
            return BlackMarketItemsProvider.GetEffectItems(user, Base.Forms.BlackMarket.BlackMarketItemsProvider.State.OwnItemsOnly, null, false, BlackMarketItemsProvider.GetIncreasePowerIds());
        }
    }
}
