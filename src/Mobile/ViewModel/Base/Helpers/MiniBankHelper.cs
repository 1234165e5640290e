/*
 * Decides which popup, if any, a purchase must pass through before the caller's callback runs.
 * ValidatePurchase is the entry point: it may close the open popup, then tries in order the
 * missing-resources popup, the resource-pack popup for black market items and a gold confirmation
 * alert, and otherwise calls the OK callback directly. GetMissingResources works out the shortfall
 * by subtracting the user's floored resources from the cost and dropping resource types the cost
 * does not use. The missing-resources popup is shown as a simple alert for gold-only costs and as
 * an advanced popup otherwise.
 */
using System;
using System.Linq;
using System.Reflection;

using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Dragon;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
    internal static class MiniBankHelper
    {
        #region variables

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Only packs of these resource types go through the storage-capacity check in
        /// TryOpenResPackPopup; packs of any other type skip the resource-pack popup.
        /// </summary>
        private static readonly ResourceTypeId[] ResPackTypesWithStorage =
        {
            ResourceTypeId.Money,
            ResourceTypeId.Uranium, 
            ResourceTypeId.Titanite,
            ResourceTypeId.Biochips
        };
        /// <summary>
        /// If one of these popups is open when ValidatePurchase starts, it stays open; any other
        /// open popup is closed first.
        /// </summary>
        private static readonly PopupType[] PopupTypesRemainingOpened = new[]
        {
            PopupType.MissingResourcesAdvancedPopup,
            PopupType.ChangeNamePopup
        };

        #endregion

        #region methods

        public static void ValidatePurchase(Params data)
        {
            // At least one callback is required; with neither, an error is logged and no popup
            // opens.
            if (data.OnOkCallback == null && data.OnCallbackWithBool == null)
            {
                Log.Error("MiniBankHelper: Callback is null");
                return;
            }
            if (CheckNeedToClosePopups())
            {
                AppViewModel.Popups.CloseAllPopups();
            }
            if (TryOpenMissingResourcesPopup(data.Price))
            {
                return;
            }
            // A Count of zero is treated as one item, so the capacity check and the pack popup
            // always work with at least one item.
            if (TryOpenResPackPopup(data.BuyingItem, data.OnCallbackWithBool, data.IsBought, (data.Count == 0) ? 1 : data.Count, data.OnOkCallback))
            {
                return;
            }
            // Only a positive gold price asks for confirmation, and the confirmation state carries
            // both callbacks. In the other branch only OnOkCallback is invoked.
            if (data.Price != null && data.Price.GoldMoney.IsGreaterThanZero())
            {
                AppViewModel.Alerts.Open(PopupType.PurchaseConfirmationPopup, new MiniBankPurchaseConfirmationContext.State(data.Price, data.OnOkCallback, data.DescriptionText, data.ButtonText, onOkCallbackWithBool: data.OnCallbackWithBool));
            }
            else
            {
                if (data.OnOkCallback != null)
                {
                    data.OnOkCallback();
                }
            }
        }

        public static Resources GetMissingResources(UserReadGuard user, Resources cost)
        {
            if (cost == null)
            {
                return null;
            }
            // Floor and Substract are applied to the clones, not to user.Resources.Raw or cost
            // directly.
            Resources user1 = user.Resources.Raw.Clone() as Resources;
            user1.Floor();
            Resources res = cost.Clone() as Resources;
            Resources diff = res.Substract(user1);
            // Components the price does not include are zeroed, so only resources the price asks
            // for can count as missing.
            ValidateResourcesDiff(cost, diff);
            // Returns the diff only if some component is still positive, otherwise null. Example:
            // cost 100 money, user has 60 money, so diff money is 40 and the diff is returned.
            return (diff.Money > 0 || diff.Uranium > 0 || diff.Titanite > 0 || diff.GoldMoney > 0 || diff.BlackCrystals > 0 || diff.Biochips > 0 || diff.ConstructionItems > 0) ? diff : null;
        }

        /// <summary>
        /// Changes diff in place; if either argument is null it does nothing.
        /// </summary>
        private static void ValidateResourcesDiff(Resources price, Resources diff)
        {
            if (price == null || diff == null)
            {
                return;
            }
            if (price.GoldMoney.IsZero())
            {
                diff.GoldMoney = 0;
            }
            if (price.Uranium.IsZero())
            {
                diff.Uranium = 0;
            }
            if (price.Titanite.IsZero())
            {
                diff.Titanite = 0;
            }
            if (price.Money.IsZero())
            {
                diff.Money = 0;
            }
            if (price.BlackCrystals.IsZero())
            {
                diff.BlackCrystals = 0;
            }
            if (price.Biochips.IsZero())
            {
                diff.Biochips = 0;
            }
            if (price.ConstructionItems.IsZero())
            {
                diff.ConstructionItems = 0;
            }
        }

        /// <summary>
        /// Reads the user, or uses the current one, and releases the guard through using once the
        /// check is done.
        /// </summary>
        public static bool TryOpenMissingResourcesPopup(Resources cost, DragonResources missingDragonResources = null, int missingDragonPoints = 0, MissingResourcesMode mode = MissingResourcesMode.VariaResourcesInfo, Action onOkCallback = null)
        {
            bool popupWasOpened = false;
            using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
            {
                popupWasOpened = TryOpenMissingResourcesPopup(user, cost, missingDragonResources, missingDragonPoints, mode, onOkCallback);
            }
            return popupWasOpened;
        }

        public static bool TryOpenMissingResourcesPopup(UserReadGuard user, Resources price, DragonResources missingDragonResources = null, int missingDragonPoints = 0, MissingResourcesMode mode = MissingResourcesMode.VariaResourcesInfo, Action onOkCallback = null)
        {
            Resources missingRes = GetMissingResources(user, price);
            // A shortfall in regular resources, any dragon resources object or positive dragon
            // points is enough to open the popup.
            bool missingResourcesExist = (missingRes != null || missingDragonResources != null || missingDragonPoints > 0);
            if (missingResourcesExist)
            {
                int additionalDragonPoints = missingDragonPoints;
                // The popup receives the full price rather than the computed shortfall, with no
                // additional resources and no description text.
                OpenMissingResourcesPopup(price, null, missingDragonResources, additionalDragonPoints, mode, null, onOkCallback);
            }
            return missingResourcesExist;
        }

        public static void OpenMissingResourcesPopup(Resources cost, AdditionalResources additionalResources = null, DragonResources missingDragonResources = null, int missingDragonPoints = 0, MissingResourcesMode mode = MissingResourcesMode.VariaResourcesInfo, string descriptionText = null, Action onOkCallback = null)
        {
            MiniBankMissingResourcesContext.State state = new MiniBankMissingResourcesContext.State(new MiniBankMissingResourcesContext.State.Params()
            {
                Price = cost, 
                AdditionalRes = additionalResources,
                DragonPoints = missingDragonPoints, 
                DragonResources = missingDragonResources, 
                Mode = mode, 
                DescriptionText = descriptionText, 
                OnOkCallback = onOkCallback
            });
            // A cost counts as gold-only when gold is positive and no other resource is used; a
            // null cost or a mixed cost goes to the advanced popup.
            bool isGMonlyCost = cost != null && cost.FromType(ResourceTypeId.GoldMoney).IsGreaterThanZero() && 
                                !cost.MoreThenOneResource();
            if (isGMonlyCost)
            {
                AppViewModel.Alerts.Open(PopupType.MissingResourcesSimplePopup, state);
            }
            else
            {
                AppViewModel.Popups.Open(PopupType.MissingResourcesAdvancedPopup, state);
            }
        }

        #endregion

        #region helpers

        private static bool CheckNeedToClosePopups()
        {
            // False when no popup is open.
            return AppViewModel.Popups.OpenedPopupType != null &&
                   !PopupTypesRemainingOpened.Contains(AppViewModel.Popups.OpenedPopupType.Value);
        }

        /// <summary>
        /// Returns true only when it opened the resource-pack popup, which stops ValidatePurchase
        /// from going on.
        /// </summary>
        private static bool TryOpenResPackPopup(BlackMarketItem bmItem, Action<bool> callbackWithBool, bool isBought, int itemsCount, Action callback = null)
        {
            if (bmItem == null || bmItem.ResourcesData == null)
            {
                return false;
            }
            ResourceTypeId packResType = bmItem.ResourcesData.Resources.ToResourcesType();
            if (!ResPackTypesWithStorage.Contains(packResType))
            {
                return false;
            }

            LostResourcesParams lostRes;
            Resources packPrice;
            using (UserReadGuard user = AppModel.ReadUser())
            {
                // The last argument is true only when the item has positive construction points.
                lostRes = BlackMarketItemHelper.CheckStoreCapacity(user, bmItem, itemsCount, (bmItem.ConstructionPointsData != null && bmItem.ConstructionPointsData.ConstructionPoints > 0));
                packPrice = bmItem.GetPrice(user);
            }
            // The purchase counts as coming from a shop popup when there is no current form or the
            // current form is not the black market form.
            bool isShopPopup = (AppViewModel.Forms.CurrentForm == null || AppViewModel.Forms.CurrentForm.Type != FormType.BlackMarketForm);
            // From a shop popup or for an already bought item, the pack popup opens only when the
            // capacity check reports lost resources; on the black market form with an unbought
            // item it always opens.
            if (isShopPopup || isBought)
            {
                if (lostRes == null || lostRes.IsEmpty)
                {
                    return false;
                }
            }
            // The popup is opened after the user guard is disposed, using the capacity result and
            // price read under it.
            AppViewModel.Alerts.Open(PopupType.ResourcePackBuyingPopup, new MiniBankBuyResPackContext.State(packPrice, bmItem, isShopPopup, isBought, callbackWithBool, null, callback, itemsCount));
            return true;
        }

        #endregion

        #region struct

        /// <summary>
        /// Input to ValidatePurchase; at least one of the two callbacks must be set, and a Count of
        /// zero is read as one.
        /// </summary>
        public struct Params
        {
            #region variables

            public Resources Price;
            public BlackMarketItem BuyingItem;
            public Action OnOkCallback;
            public Action<bool> OnCallbackWithBool;
            public bool IsBought;
            public string DescriptionText;
            public string ButtonText;
            public int Count;

            #endregion
        }

        #endregion
    }
}
