/*
 * Lists the non-strategy troops on sale for one category chosen in the constructor.
 * AttackingTroops keeps the Attacking kind, and any other category keeps the Defensive and Recon
 * kinds. Like the strategy tab, Refresh drops types whose sale ended before the user's
 * normalization time or that lack troop or saleable info. It then sorts the rest with a negated
 * TroopsHelper comparison and passes them to the virtual SetCollection. The extended subclass
 * overrides only that step to build extended item contexts.
 */
using System.Linq;
using System.Collections.Generic;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.TroopItems;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket
{
    public class BlackMarketTroopsTabContext : ConstantTabContext<Categories>
    {
        private readonly Categories _category;

        public readonly ContextList<BlackMarketTroopsItemContext> Collection =
                                    new ContextList<BlackMarketTroopsItemContext>();

        public BlackMarketTroopsTabContext(Categories tab) {
            _category = tab;
        }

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
                    !((TroopsTypeId)sot.Id).IsStrategyUnit()) {
                    // Only AttackingTroops takes the attacking branch, so any other category
                    // passed in, not just DefensiveTroops, gets defensive and recon units.
                    if (_category == Categories.AttackingTroops ? 
                        sot.TroopsInfo.KindId == TroopsKindId.Attacking : 
                        (sot.TroopsInfo.KindId == TroopsKindId.Defensive || sot.TroopsInfo.KindId == TroopsKindId.Recon)) {
                        yield return new BlackMarketItemBaseContext.Parameters (1) {
                            Type = sot
                        };
                    }
                }
            }
        }

        /// <summary>
        /// The category is fixed at construction, which lets one class serve both the attacking and
        /// the defensive tab.
        /// </summary>
        public override Categories Data { get { return _category; } }
    }

    /// <summary>
    /// Same filtering and sorting as the base tab, but the list holds extended troop item contexts.
    /// </summary>
    class BlackMarketTroopsTabExtendedContext : BlackMarketTroopsTabContext {

        public BlackMarketTroopsTabExtendedContext (Categories tab)
            : base(tab) { }

        protected override void SetCollection(IEnumerable<BlackMarketItemBaseContext.Parameters> list) {
            Collection.GetSetter(list).Set<BlackMarketTroopsItemExtendedContext>();
        }
    }
}
