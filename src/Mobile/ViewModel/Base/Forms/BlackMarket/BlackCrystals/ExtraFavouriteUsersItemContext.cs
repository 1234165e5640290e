/*
 * Drives one extra-favourite-users boost offer row, in the same way as the caravan boost row. Set
 * stores the boost type and the parent's callback, and shows the global extra-favourite limit, the
 * boost value and the black-crystal price. OnBuy wraps the buy command so the callback runs on an
 * OK result, and hands its Execute to MiniBankHelper.ValidatePurchase.
 */
using System;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.BlackCrystals {
    public class ExtraFavouriteUsersItemContext : SimpleContext, ISettableContext<ExtraFavouriteUsersItemContext.State> {
        private ExtraFavoriteUsersBoostType _extraFavouriteUsersType;

        private Action _callback;
        
        public readonly IntProperty MaxExtraFavoriteUsersLimit = new IntProperty();
        public readonly IntProperty BoostValue = new IntProperty();
        public readonly BlackMarketItemPriceContext ItemPrice = new BlackMarketItemPriceContext();
        
        public void Set(State state) {
            _extraFavouriteUsersType = state.BoostType;

            // The limit comes from static KnownUsersData, so every row of this kind shows the same
            // value.
            MaxExtraFavoriteUsersLimit.Set(StaticData.Current.KnownUsersData.MaxExtraFavoriteUsersLimit);
            ItemPrice.Set(Resources.FromBlackCrystals(_extraFavouriteUsersType.Price.BlackCrystals), false);
            _callback = state.Callback;
            BoostValue.Set(state.BoostType.BoostValue);
        }

        public void OnBuy() {
            var cmd = new BuyExtraFavoriteUsersCmd(_extraFavouriteUsersType.TypeId);
            // Executes only when validation calls OnOkCallback; an OK result then runs the
            // parent's callback if one was given.
            Action action = cmd.IfOk(_ => {
                if (_callback != null) {
                    _callback.Invoke();
                }
            }).Execute;
            // The validated amount is the absolute value of the displayed price, taken in black
            // crystals.
            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params {
                Price = Resources.FromType(ResourceTypeId.BlackCrystals, Math.Abs((int)(ReadProperty<int>)ItemPrice.Price)),
                OnOkCallback = action
            });
        }

        /// <summary>
        /// Supplied by the parent list: the boost type to sell and the action to run after a
        /// successful purchase.
        /// </summary>
        public class State {
            public ExtraFavoriteUsersBoostType BoostType;
            public Action Callback;
        }
    }
}
