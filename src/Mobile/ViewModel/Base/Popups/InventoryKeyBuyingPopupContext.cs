/*
 * Shows a black-market item, looked up by the state's type id, and buys it after the mini bank
 * purchase check. Set resolves the item once per state and marks the popup dirty, and Refresh then
 * reads it again on each change of the user's black-market items, so the owned count follows a
 * purchase. OnBuy prices the item from a fresh user read, and the confirmed command closes the
 * popup.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Offers the key that opens a sealed inventory chest: its name, rarity, how many the user owns
    /// and its price. Buying goes through the purchase check.
    /// </summary>
    public class InventoryKeyBuyingPopupContext : PopupContextRefreshable<InventoryKeyBuyingPopupContext.State>
    {
        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly IntProperty KeyRarity = new IntProperty();
        public readonly IntProperty KeysQuantity = new IntProperty();
        public readonly ResourcesContext Price = new ResourcesContext();

        /// <summary>
        /// Resolved in Set from static data; when the type id is unknown it is null, and then
        /// Refresh and OnBuy do nothing.
        /// </summary>
        private BlackMarketItem _item;

        protected override bool NullableState
        {
            get { return false; }
        }

        protected override void Set()
        {
            _item = StaticData.Current.BlackMarketData.GetType(CurrentState.TypeId);
            MarkAsDirty();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.BlackMarket.ItemsChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            if (_item == null)
                return;

            Name.Set(_item.Name);
            Description.Set(_item.Description);
            // Rarity is set only for items that carry key data; otherwise it keeps its previous
            // value.
            if (_item.InventoryKeyData != null)
                KeyRarity.Set((int) _item.InventoryKeyData.Rareness);
            KeysQuantity.Set(user.BlackMarket.GetItemsCount(_item));
            Price.Set(_item.GetPrice(user));
        }

        public void OnBuy()
        {
            if (_item == null)
                return;

            // OnBuy runs outside Refresh, so the price is read under its own user guard, which is
            // released before the confirmation opens.
            Resources price;
            using (var user = AppModel.ReadUser())
            {
                price = _item.GetPrice(user);
            }

            // The id is copied before the callback, so the command buys the priced item even if a
            // later Set replaces _item before OK is pressed.
            var typeId = _item.Id;
            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
            {
                Price = price,
                BuyingItem = _item,
                OnOkCallback = () =>
                {
                    new BuyBlackMarketItemCmd(typeId).Execute();
                    ClosePopup();
                }
            });
        }

        public class State
        {
            public int TypeId;
        }
    }
}
