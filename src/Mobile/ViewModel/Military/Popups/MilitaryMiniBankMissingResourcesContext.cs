/*
 * Lists black market resource packs that cover the player's missing resources for the current
 * mode, creating a military black market item context for each offer.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Mobile.ViewModel.Military.Forms.BlackMarket;

namespace Assets.Mobile.ViewModel.Military.Popups
{
    class MilitaryMiniBankMissingResourcesContext : MiniBankMissingResourcesContext
    {
        protected override void SetResourcePacks(UserReadGuard user, Resources missingResources)
        {
            ResourcePacksList
                .GetSetter(SetResourcePacksOffers(user, missingResources, CurrentState.Mode))
                .Set<MilitaryBlackMarketResourcesItemsContext>();
        }
    }
}
