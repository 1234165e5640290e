/*
 * One row of the buy-and-use popup list. Set stores the two actions, reads the item's display
 * data, price and owned count through a user read guard, and publishes them in bindable
 * properties; Use and BuyAndUse invoke the stored actions.
 */
using System;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Core.Model;
using System.Linq;

namespace Assets.Mobile.ViewModel.Base.Popups.BuyAndUseItemPopup
{
    public class BuyAndUseItemListItemContext : SimpleContext, ISettableContext<BuyAndUseItemListItemContext.State>
    {
        private Action _useItemAction;
        private Action _buyAndUseItemAction;

        public class State
        {
            public BlackMarketItemBaseContext.Parameters BlackMarketItemParameters;

            public Action UseItemAction;

            public Action BuyAndUseItemAction;

            public bool IsLast;
        }

        public readonly StringProperty Name = new StringProperty();

        public readonly TrophyItemRegularContext ItemContext = new TrophyItemRegularContext();

        public readonly ResourcesContext ItemPrice = new ResourcesContext();

        public readonly IntProperty PriceResourceType = new IntProperty();

        public readonly IntProperty AvailableAmount = new IntProperty();

        public readonly BoolProperty IsItemAvailable = new BoolProperty();

        public readonly BoolProperty IsLast = new BoolProperty();

        public void Set(State state)
        {
            IsLast.Set(state.IsLast);
            _useItemAction = state.UseItemAction;
            _buyAndUseItemAction = state.BuyAndUseItemAction;
            BlackMarketItem item;
            Resources price;
            int availableCount;
            // All model reads happen while the guard is open; the results are kept in locals so
            // the properties can be set after it is disposed.
            using (var serverReadGuard = AppModel.ReadUserOrUseCurrent())
            {
                var count = state.BlackMarketItemParameters.Count;
                item = state.BlackMarketItemParameters.Item;
                // The entry's count is passed in so the display data can reflect the merged
                // amount.
                var data = TrophiesHelper.GetTrophiesContexts(item, serverReadGuard, count, null).FirstOrDefault();
                // On a missing entry the method stops with IsLast and the actions already updated,
                // but the name, price and amount keep their earlier values.
                if (data == null)
                    return;

                price = serverReadGuard.Shop.GetBlackMarketItemPrice(item);
                // With no price the resource type keeps its previous value, while ItemPrice below
                // is still set to null.
                if (price != null)
                {
                    PriceResourceType.Set((int)price.ToResourcesType());
                }
                availableCount = serverReadGuard.BlackMarket.GetItemsCount(item);
                ItemContext.Set(serverReadGuard, data);
            }
            Name.Set(item.Name);
            ItemPrice.Set(price);
            // Availability comes from the player's black market stock, not from the count in the
            // parameters.
            IsItemAvailable.Set(availableCount > 0);
            AvailableAmount.Set(availableCount);
        }

        public void BuyAndUse()
        {
            // Runs the action stored by the most recent Set.
            _buyAndUseItemAction();
        }

        public void Use()
        {
            _useItemAction();
        }
    }
}
