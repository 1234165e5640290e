/*
 * Units tab used by the extended my-items form: it passes a single group link of combat,
 * consumption and unit-travel boost categories to the base tab, and adds troop-sending boosts to
 * the base lists when movement boosts are enabled in the app settings.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.BoostItems;

namespace Assets.Mobile.ViewModel.Base.Forms.MyItems
{
    class UnitsTabExtendedContext : UnitsItemsTabContext
    {
        public UnitsTabExtendedContext()
            : base(GetGroupLink())
        {
        }

        /// <summary>
        /// The tab's one group link; the my-items button counts the owned items through it.
        /// </summary>
        public static MultiTabContext<Categories>.GroupLink GetGroupLink()
        {
            return new MultiTabContext<Categories>.GroupLink(
                Categories.CombatBoosts, 
                Categories.ConsumptionBoosts, Categories.UnitTravelBoost);
        }

        protected override void FillData(UserReadGuard user)
        {
            base.FillData(user);

            // With the feature off the troop-sending list is not touched, so it keeps whatever it
            // already held.
            if (AppModel.Settings.Features.MovementBoostsEnabled)
            {
                SendingTroopsBoostItemsCollection
                    .GetSetter(GetBoostsSendingTroopsList(user))
                    .Set<BlackMarketBoostItemExtendedContext>();
            }
        }
    }
}
