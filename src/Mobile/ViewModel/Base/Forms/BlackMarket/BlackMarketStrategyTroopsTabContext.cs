/*
 * Lists the strategy units on sale in the black market. Refresh walks the black market troop types
 * in static data and skips entries whose sale ended before the user's normalization time. It also
 * keeps only types that exist, carry troop and saleable info, and are strategy units. Survivors
 * are sorted with a negated TroopsHelper comparison and handed to the virtual SetCollection, which
 * subclasses override to pick the item context type. The tab's category is always StrategyTroops.
 */
using System.Linq;
using System.Collections.Generic;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.TroopItems;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket
{
    public class BlackMarketStrategyTroopsTabContext : ConstantTabContext<Categories>
    {
        public readonly ContextList<BlackMarketTroopsItemContext> Collection =
                                    new ContextList<BlackMarketTroopsItemContext>();

        protected override void Refresh(UserReadGuard user)
        {
            var items = GetTroops(user).ToList();
            // Negating the comparer reverses the order CompareTroops defines. Power is recomputed
            // for both sides on every comparison.
            items.Sort((cA, cB) => -TroopsHelper.CompareTroops(user, cA.Type, cB.Type, TroopsHelper.CalculatePower(cA.Type), 
                        TroopsHelper.CalculatePower(cB.Type)));
            SetCollection(items);
        }

        protected virtual void SetCollection(IEnumerable<BlackMarketItemBaseContext.Parameters> list) {
            Collection.Set(list);
        }

        private IEnumerable<BlackMarketItemBaseContext.Parameters> GetTroops(UserReadGuard user) {
            foreach (var t in StaticData.Current.BlackMarketData.TroopTypes) {
                // Entries with no end time stay listed, and one ending exactly at the
                // normalization time is still kept.
                if (t.SaleToDateTime.HasValue && t.SaleToDateTime.Value < user.Normalization.Time) {
                    continue;
                }
                var sot = StaticData.GetObjectType((int)t.TroopsTypeId);
                if (sot != null && sot.TroopsInfo != null && sot.SaleableInfo != null &&
                    ((TroopsTypeId)sot.Id).IsStrategyUnit()) {
                    yield return new BlackMarketItemBaseContext.Parameters (1) {
                        Type = sot
                    };
                }
            }
        }

        public override Categories Data { get { return Categories.StrategyTroops; } }
    }
}
