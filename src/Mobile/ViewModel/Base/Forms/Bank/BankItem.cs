/*
 * Shows one payment product in the bank list. Set copies the product's gold amount, tier, price
 * and offer labels into bindable properties. Refresh adds bluelight points while a bluelight is
 * active, and RefreshOnNormalized keeps the gift-discount countdown text current. OnClickBuy
 * starts the purchase of the stored product. When the store does not allow purchases, it shows an
 * error popup with a support button instead.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Bluelight.Data;
using Assets.Core.Model.Gameplay.Payments;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Bank
{
    public class BankItem : RefreshableContext, ISettableContext<IapProduct>
    {
        public readonly BoolProperty BlueLightActive = new BoolProperty();

        public readonly IntProperty Tier = new IntProperty();
        public readonly LongProperty Amount = new LongProperty();
        public readonly StringProperty Price = new StringProperty();
        public readonly StringProperty OldPrice = new StringProperty();
        public readonly StringProperty BlueLightPoints = new StringProperty();
        public readonly StringProperty OfferValue = new StringProperty();
        public readonly StringProperty OfferTitle = new StringProperty();
        public readonly StringProperty SpecialOfferTime = new StringProperty();
        public readonly StringProperty DiscountAttempts = new StringProperty();
        public readonly BoolProperty DiscountAttemptsShow = new BoolProperty();
        public readonly BoolProperty IsRegularOffer = new BoolProperty();

        /// <summary>
        /// Filled by Set; the buy and bluelight paths read it.
        /// </summary>
        private IapProduct _product;

        public void Set(IapProduct product)
        {
            // A null product is ignored and the item keeps what it showed before.
            if (product == null)
            {
                return;
            }

            _product = product;
            Amount.Set(product.GoldMoney);
            // Stored one lower than the product's tier, so PurchaseTier 1 gives Tier 0.
            Tier.Set(product.PurchaseTier - 1);

            // With no store price string, the product's Amount is shown in dollars: Amount 4.99
            // gives "4.99 USD".
            if (!string.IsNullOrEmpty(product.Price))
            {
                Price.Set(product.Price);
            }
            else
            {
                Price.Set(string.Format("{0} USD", product.Amount));
            }

            // A gold bonus takes precedence over an economy figure. A product with neither is a
            // regular offer and no offer value is set.
            if (product.GoldMoneyBonus > 0)
            {
                IsRegularOffer.Set(false);
                OfferValue.Set(Localizer.Instance.Localize("forms-bank-free", product.GoldMoneyBonus));
            }
            else if (product.Economy > 0)
            {
                IsRegularOffer.Set(false);
                OfferValue.Set(Localizer.Instance.Localize("forms-bank-economy", product.Economy));
            }
            else
            {
                IsRegularOffer.Set(true);
            }

            // Popular takes precedence over best offer; otherwise the title is set empty.
            if (product.IsPopularOffer)
            {
                OfferTitle.SetLocalizedValue("forms-bank-popular");
            }
            else if (product.IsBestOffer)
            {
                OfferTitle.SetLocalizedValue("forms-bank-bestOffer");
            }
            else
            {
                OfferTitle.Set(string.Empty);
            }
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.EnableOnNormalized(user);
        }

        protected override void Refresh(UserReadGuard user)
        {

            // Points are computed from the product's Amount while a bluelight is active. When none
            // is active, only BlueLightActive changes and the points text keeps its last value.
            BluelightState bluelight = user.Bluelight.GetActive();
            BlueLightActive.Set(bluelight != null);
            if (bluelight != null)
            {
                BlueLightPoints.Set(Localizer.Instance.Localize("controls-bluelight-coins", user.Bluelight.GetPointByPrice(_product.Amount)));
            }
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            // Without a gift discount the countdown text is left as it was.
            if (user.GlobalEvents.GiftDiscount == null)
            {
                return;
            }

            var time = GlobalEventsHelper.GetTreasureBoxOrGiftDiscountTime(user);
            string value;
            // A missing time, or one of zero seconds or less, shows an empty string.
            if (time.HasValue && time.Value.TotalSeconds > 0)
            {
                value = FormatHelper.GetDateTimeString(time.Value, DateFormatModes.ThreeValues, false, false, false, false);
            }
            else
            {
                value = string.Empty;
            }

            SpecialOfferTime.Set(value);
        }

        public void OnClickBuy()
        {
            if (_product == null)
            {
                return;
            }

            // A purchase is attempted only when the store allows it. Otherwise a popup offers
            // Continue or Support, and Support opens the support form.
            if (AppModel.Payments.CanMakePurchases())
            {
                AppModel.Payments.PurchaseItem(_product);
            }
            else
            {
                AppViewModel.ErrorAlerts.OpenSync(PopupType.ErrorPopup, new ErrorPopupContextState
                {
                    Message = Localizer.Instance.Localize("forms-bank-purchasesNotAllowed"),
                    ErrorData = null,
                    Caption = null,
                    ErrorMessageType = ErrorType.Logic,
                    Buttons = ErrorDialogResult.Continue | ErrorDialogResult.Support,
                    OnDialogResult = result =>
                    {
                        if (result == ErrorDialogResult.Support)
                        {
                            AppViewModel.KayakoSupport.OpenSupportForm(null);
                        }
                    },
                    TimeoutMs = 0
                });
            }
        }
    }
}
