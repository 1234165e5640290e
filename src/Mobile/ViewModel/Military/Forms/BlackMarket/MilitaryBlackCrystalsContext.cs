/*
 * Black crystals tab of the black market, where the auto-hide item offers depend on the sector
 * having an active bunker. GetAutoHideItems passes the base items through only when a bunker is
 * active and returns an empty sequence otherwise. SetAutoHideItems binds that result into
 * AutoHideItems as military auto-hide item contexts.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.BlackCrystals;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.ForArmy;

namespace Assets.Mobile.ViewModel.Military.Forms.BlackMarket
{
    public class MilitaryBlackCrystalsContext : BlackCrystalsContext
    {
        protected override ResourceTypeId ResourceType => ResourceTypeId.BlackCrystals;

        public MilitaryBlackCrystalsContext()
        {
        }

        protected override void SetAutoHideItems(UserReadGuard user)
        {
            // Each parameter set becomes a MilitaryBlackMarketAutoHideItemContext, which adds the
            // bunker check when the item is used.
            AutoHideItems.GetSetter<BlackMarketAutoHideItemContext, BlackMarketItemBaseContext.Parameters>(GetAutoHideItems(user))
                .Set<MilitaryBlackMarketAutoHideItemContext>();
        }

        protected override IEnumerable<BlackMarketItemBaseContext.Parameters> GetAutoHideItems(UserReadGuard user)
        {
            {
                // With no active bunker the list is empty, so no auto-hide offers are shown.
                return user.Sector.HasActiveBunker()
                    ? base.GetAutoHideItems(user)
                    : Enumerable.Empty<BlackMarketItemBaseContext.Parameters>();
            }
        }
    }
}
