/*
 * Strategy-troops tab that keeps the base filtering and sorting but fills the shared Collection
 * with extended troop item contexts.
 */
using System.Collections.Generic;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.TroopItems;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model.Gameplay;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket
{
    public class BlackMarketStrategyTroopsExtendedTabContext : BlackMarketStrategyTroopsTabContext {

        protected override void SetCollection(IEnumerable<BlackMarketItemBaseContext.Parameters> list) {
            Collection.GetSetter(list).Set<BlackMarketTroopsItemExtendedContext>();
        }
    }
}
