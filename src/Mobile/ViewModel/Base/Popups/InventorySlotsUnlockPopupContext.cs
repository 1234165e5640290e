/*
 * Shows how many storage slots the next purchase unlocks and what they cost, refreshed on each
 * inventory change, and buys them after the mini bank purchase check. OnBuy reads the price again
 * instead of using the one shown, and closes the popup at once when there is nothing to buy. The
 * buy command blocks the UI while it runs, and the popup closes right after the command is issued.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Inventory.Commands;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Buys the next locked storage slots of the inventory, as many as the settings name, at the
    /// sum of their prices.
    /// </summary>
    public class InventorySlotsUnlockPopupContext : PopupContextRefreshable
    {
        public readonly IntProperty SlotsCount = new IntProperty();
        public readonly BoolProperty CanBuy = new BoolProperty();
        public readonly ResourcesContext Price = new ResourcesContext();

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Inventory.OnInventoryChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            SlotsCount.Set(AppModel.Settings.Features.Inventory.PurchaseStorageSlotCount);
            // Null when the next slots are missing or already open.
            var price = user.Inventory.GetLockedSlotsPrice();
            CanBuy.Set(price != null);
            Price.Set(price);
        }

        public void OnBuy()
        {
            Resources price;
            using (var user = AppModel.ReadUser())
            {
                price = user.Inventory.GetLockedSlotsPrice();
            }

            // Slots opened since the last refresh leave no price, so the popup just closes without
            // any purchase dialog.
            if (price == null)
            {
                ClosePopup();
                return;
            }

            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
            {
                Price = price,
                OnOkCallback = () =>
                {
                    new BuyInventoryStorageSlotsCmd().BlockUi().Execute();
                    ClosePopup();
                }
            });
        }
    }
}
