/*
 * Drives one caravan-capacity boost offer row. Set stores the boost type and the parent's
 * callback, and shows the boost's black-crystal price and value. OnBuy wraps the buy command and
 * passes its Execute to MiniBankHelper.ValidatePurchase as the OK callback.
 */
using System;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.BlackCrystals {
    public class BlackMarketCaravansBoostContext : SimpleContext, ISettableContext<BlackMarketCaravansBoostContext.State> {
        private CaravansCapacityBoostType _caravanBoostType;

        private Action _callback;

        public readonly BlackMarketItemPriceContext ItemPrice = new BlackMarketItemPriceContext();
        public readonly StringProperty BoostValue = new StringProperty();
        
        public void Set(State state) {
            _caravanBoostType = state.Type;
            ItemPrice.Set(Resources.FromBlackCrystals(state.Type.Price.BlackCrystals) , false);
            BoostValue.Set(state.Type.BoostValue);
            _callback = state.Callback;
        }

        public void OnBuy() {
            var cmd = new BuyCaravansCapacityBoostCmd(_caravanBoostType.TypeId);
            // The command runs only if validation calls OnOkCallback; on an OK result the stored
            // callback runs, and a null callback is skipped.
            Action action = cmd.IfOk(_ => {
                if (_callback != null) {
                    _callback.Invoke();
                }
            }).Execute;
            // The price is rebuilt from the displayed ItemPrice.Price with Math.Abs, so a stored
            // -50 is validated as 50 black crystals.
            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params {
                Price = Resources.FromType(ResourceTypeId.BlackCrystals, Math.Abs((int)(ReadProperty<int>)ItemPrice.Price)),
                OnOkCallback = action
            });
        }

        /// <summary>
        /// Passed in by the parent list: the boost type to sell and the action to run after a
        /// successful purchase.
        /// </summary>
        public class State {
            public CaravansCapacityBoostType Type;
            public Action Callback;
        }
    }
}
