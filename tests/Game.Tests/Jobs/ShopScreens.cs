/*
 * Supplies the shop screens with the states their openers would give them: the black market, the
 * purchase confirmation, both missing-resources popups, the resource-pack popup and the VIP
 * level-up and explanation screens. Four of the popup openings also name AppViewModel.Alerts as
 * their Manager, and the others leave it unset. The prices and items come from StaticData.Current
 * through Item, and both missing-resources states are built by Missing. Because every state is
 * made inside a factory, the static data and the user are read only when a state is requested.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.VipStatus;
using Assets.Mobile.ViewModel.Base.Popups;
using Game.Tests.Views;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The shop's screens that their openers give a state or open through the alerts' manager.
    /// </summary>
    public sealed class ShopScreens : IScreenStates
    {
        public IEnumerable<ScreenOpening> Openings
        {
            // This is an iterator, so every enumeration yields fresh openings and none of their
            // factories has run yet.
            get
            {
                // MilitaryMainNavigationContext.OnShowBlackMarketClick.
                yield return new ScreenOpening
                {
                    Screen = FormType.BlackMarketForm,
                    State = () => new BlackMarketBaseContext.State(Categories.InfantryTroops)
                };
                // MiniBankHelper.ValidatePurchase, for an item's gold price.
                yield return new ScreenOpening
                {
                    Screen = PopupType.PurchaseConfirmationPopup,
                    State = () => new MiniBankPurchaseConfirmationContext.State(Item(BlackMarketItemTypeId.BoostItems).OriginalPrice, () => { }),
                    Manager = () => AppViewModel.Alerts
                };
                // MiniBankHelper.OpenMissingResourcesPopup, for a gold price above the user's gold.
                yield return new ScreenOpening
                {
                    Screen = PopupType.MissingResourcesSimplePopup,
                    State = () => Missing(Resources.FromType(ResourceTypeId.GoldMoney, 1000)),
                    Manager = () => AppViewModel.Alerts
                };
                // MiniBankHelper.OpenMissingResourcesPopup, for a price of other resources.
                yield return new ScreenOpening
                {
                    Screen = PopupType.MissingResourcesAdvancedPopup,
                    State = () => Missing(Resources.FromTUM(0, 0, 100000))
                };
                // MiniBankHelper.TryOpenResPackPopup, for a resource pack of the black market.
                yield return new ScreenOpening
                {
                    Screen = PopupType.ResourcePackBuyingPopup,
                    State = () =>
                    {
                        // The same static item supplies both the price and the pack, so the price
                        // shown is always the pack's own OriginalPrice.
                        var pack = Item(BlackMarketItemTypeId.ResourceItems);
                        // The empty lambda, like the one in the purchase confirmation, gives the
                        // callback argument a body that does nothing.
                        return new MiniBankBuyResPackContext.State(pack.OriginalPrice, pack, true, false, null, null, () => { }, 1);
                    },
                    Manager = () => AppViewModel.Alerts
                };
                // AutoOpenVipPopupQuery, for the user's VIP level.
                yield return new ScreenOpening
                {
                    Screen = PopupType.VipLevelUpPopup,
                    State = () =>
                    {
                        // The state is the VipLevelInfo of the user's current VIP level, looked up
                        // while the user read is open. The read is disposed once the value is
                        // returned.
                        using (var user = AppModel.ReadUser())
                            return StaticData.Current.VipData.GetVipLevelInfo(user.Vip.VipLevel);
                    },
                    Manager = () => AppViewModel.Alerts
                };
                // VipLevelUpContext.ExplanationVipStatusCurrentLevelClickHandler.
                yield return new ScreenOpening
                {
                    Screen = FormType.VipStatusExplanationForm,
                    State = () => new VipStatusExplanationContext.State { BonusesOpen = true }
                };
            }
        }

        /// <summary>
        /// Returns the first static black-market item of the given type, looked up by the type's
        /// integer value. First throws if that type has no items.
        /// </summary>
        private static BlackMarketItem Item(BlackMarketItemTypeId type)
        {
            return StaticData.Current.BlackMarketData.BlackMarketItemsByTypeId[(int)type].First();
        }

        private static MiniBankMissingResourcesContext.State Missing(Resources price)
        {
            // Only Price is set on the Params. For example, the simple popup's opening passes a
            // gold price of 1000.
            return new MiniBankMissingResourcesContext.State(new MiniBankMissingResourcesContext.State.Params { Price = price });
        }
    }
}
