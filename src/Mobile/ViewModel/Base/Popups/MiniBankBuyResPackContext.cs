/*
 * Fills the mini bank popup for a black-market pack. Base SetInfo shows the price, then the item's
 * name, the count and the two flags come from the state. The storage check runs with the pack's
 * count and is told whether the item brings construction points, and its result fills the
 * lost-resources block. The base class runs SetInfo on each refresh and handles OK and close.
 */
using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Buying a resource pack: its price and, when storage can't hold the pack, what would be
    /// lost. OK buys through the state's callbacks.
    /// </summary>
    public class MiniBankBuyResPackContext : MiniBankContext<MiniBankBuyResPackContext.State>
    {
        public class State : BaseState
        {
            public readonly BlackMarketItem BuyingItem;
            /// <summary>
            /// Opened outside the black market form.
            /// </summary>
            public readonly bool IsShopPopup;
            public readonly bool IsBought;
            public readonly int Count;

            /// <summary>
            /// The base gets no additional resources, no deadline and no button text, so FillText
            /// makes the button read OK.
            /// </summary>
            public State(Resources price, BlackMarketItem buyingItem, bool isShopPopup, bool isBought,
                Action<bool> onOkCallbackWithBool, string text, Action onOkCallback, int count)
                : base(price, null, onOkCallback, onOkCallbackWithBool, null, text)
            {
                BuyingItem = buyingItem;
                IsShopPopup = isShopPopup;
                IsBought = isBought;
                Count = count;
            }
        }

        public readonly StringProperty Name = new StringProperty();
        public readonly IntProperty Count = new IntProperty();
        public readonly BoolProperty IsShopPopup = new BoolProperty();
        public readonly BoolProperty IsBought = new BoolProperty();
        public readonly BoolProperty HasLostResources = new BoolProperty();
        public readonly StringProperty LostResourcesMessage = new StringProperty();
        public readonly ResourcesContext LostResources = new ResourcesContext { IsHideEmpty = true };

        protected override void SetInfo(UserReadGuard user)
        {
            base.SetInfo(user);

            var item = CurrentState.BuyingItem;
            Name.Set(item.Name);
            Count.Set(CurrentState.Count);
            IsShopPopup.Set(CurrentState.IsShopPopup);
            IsBought.Set(CurrentState.IsBought);

            // The last argument is true only for items with construction point data whose amount
            // is above zero; zero points count the same as no data.
            var lost = BlackMarketItemHelper.CheckStoreCapacity(user, item, CurrentState.Count,
                item.ConstructionPointsData != null && item.ConstructionPointsData.ConstructionPoints > 0);
            // A null or empty result hides the block: the flag goes false, the message becomes
            // empty and null is passed as the lost resources.
            var hasLost = lost != null && !lost.IsEmpty;
            HasLostResources.Set(hasLost);
            LostResourcesMessage.Set(hasLost ? lost.Message : string.Empty);
            LostResources.Set(hasLost ? lost.Res : null);
        }
    }
}
