using System;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;

namespace Assets.Mobile.ViewModel.Base.Popups.BuyAndUseItemPopup
{
    public partial class BuyAndUseItemContext
    {
        /// <summary>
        /// A row's actions close the popup before they run. A row without its own buy-and-use
        /// action buys the item after this popup's confirmation and then uses it.
        /// </summary>
        private BuyAndUseItemListItemContext.State GetItemState(BlackMarketItemBaseContext.Parameters parameters,
            Action useItemAction, Action buyAndUseItemAction)
        {
            var item = parameters.Item;
            return new BuyAndUseItemListItemContext.State
            {
                BlackMarketItemParameters = parameters,
                UseItemAction = () => Execute(useItemAction),
                BuyAndUseItemAction = buyAndUseItemAction != null
                    ? (Action)(() => Execute(buyAndUseItemAction))
                    : () => BuyAndUse(item.GetPrice(), () => new BuyBlackMarketItemCmd(item.Id).IfOk(() => Execute(useItemAction)).Execute())
            };
        }
    }
}
