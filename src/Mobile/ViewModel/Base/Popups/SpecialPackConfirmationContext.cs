/*
 * Backs a confirmation popup for buying an inventory storage slot. Set copies the buy flag and the
 * price from the state. OnBuy hands the price to the mini-bank validation, which runs the purchase
 * command only through its ok callback. GoTo opens the user info form instead, and every action
 * ends by closing the popup.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.ViewModel;
using Assets.Core.Model.Gameplay.Inventory.Commands;


namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class SpecialPackConfirmationContext : PopupContext<SpecialPackConfirmationContext.State>
    {
        #region Public properties

        public readonly BoolProperty CanBuy = new BoolProperty();

        #endregion

        #region State

        public class State
        {
            public bool CanBuySlot;
            public Assets.Core.Model.Gameplay.Common.Resources Price;
        }

        #endregion

        private Assets.Core.Model.Gameplay.Common.Resources _price;

        #region UI Event handlers

        /// <summary>
        /// With no state, the method returns before writing anything, so CanBuy and the stored
        /// price keep their earlier values.
        /// </summary>
        protected override void Set()
        {
            if (CurrentState == null)
            {
                return;
            }

            CanBuy.Set(CurrentState.CanBuySlot);
            _price = CurrentState.Price;
        }

        public void OnBuy()
        {
            var parameters = new MiniBankHelper.Params();
            parameters.Price = _price;
            var cmd = new BuyInventoryStorageSlotsCmd();
            // The purchase runs only if validation calls this callback, and the UI is blocked
            // while it runs. The popup closes right after validation starts, whatever the outcome.
            parameters.OnOkCallback = cmd.BlockUi().Execute;
            MiniBankHelper.ValidatePurchase(parameters);
            OnClose();
        }

        public void GoTo()
        {
            AppViewModel.Forms.Open(FormType.CurrentUserInfoForm);
            OnClose();
        }

        public void OnClose()
        {
            Close(false);
        }
        #endregion
    }
}
