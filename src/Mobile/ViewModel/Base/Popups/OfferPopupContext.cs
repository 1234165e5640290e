/*
 * Shows a triggered promotion offer and keeps it in step with the offer's state. The popup closes
 * itself when the offer is inactive at open or is deactivated later. The deactivation handler
 * added on open is removed on close.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Triggers.Commands;
using Assets.Core.Model.Gameplay.Triggers.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Bank;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class OfferPopupContext : PopupContextRefreshable<UserTriggerPromotion>
    {
        #region api

        public readonly OfferInfoContext OfferInfo = new OfferInfoContext();

        #endregion

        #region internal

        protected override void Initialize(Core.Model.Gameplay.UserReadGuard user)
        {
            OfferInfo.Set(user, CurrentState);

            if (!OfferInfo.IsActive)
            {
                // An inactive offer closes before any handler is subscribed.
                ClosePopup();
                return;
            }

            OfferInfo.Deactivated += OnOfferDeactivated;

            // Only an offer not read yet is marked as read. Errors from that command
            // show no popup.
            if (CurrentState.State != Core.Model.Gameplay.Triggers.Data.TriggerPromotionStateId.NotRead) return;
            new MarkTriggerPromotionsAsReadCmd(CurrentState.PromotionId).DisableErrorPopup().Execute();
        }

        public override void OnClosed()
        {
            OfferInfo.Deactivated -= OnOfferDeactivated;
        }

        #endregion

        #region external

        public void OnOfferBuy()
        {
            // The popup closes before the purchase is started.
            ClosePopup();
            OfferInfo.BuyOffer();
        }
        
        private void OnOfferDeactivated()
        {
            // Runs through OfferInfo's Deactivated event while the popup is open.
            Close(true);
        }

        #endregion
    }
}
