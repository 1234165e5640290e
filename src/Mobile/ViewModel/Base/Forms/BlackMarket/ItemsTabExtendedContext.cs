using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.BoostItems;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket
{
    /// <summary>
    /// Items tab of the extended shop: the boosts are shown with the extended boost rows, as in the
    /// extended tabs of the player's own items.
    /// </summary>
    public class ItemsTabExtendedContext : ItemsTabContext
    {
        public ItemsTabExtendedContext(params GroupLink[] groups) : base(groups)
        {
        }

        protected override void SetBoostItems(UserReadGuard user)
        {
            ConstructionItemsCollection.GetSetter(BlackMarketItemsProvider.GetConstructionItems(user, BlackMarketItemsProvider.State.BuyableItems))
                .Set<BlackMarketBoostItemExtendedContext>();
            SendingTroopsBoostItemsCollection.GetSetter(BlackMarketItemsProvider.GetSendTroopsBoostItems(user, BlackMarketItemsProvider.State.BuyableItems))
                .Set<BlackMarketBoostItemExtendedContext>();
        }
    }
}
