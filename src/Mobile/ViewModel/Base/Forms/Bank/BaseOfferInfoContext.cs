/*
 * Holds one trigger promotion for display and purchase. Set stores a reference to the promotion,
 * resolves its trigger pack and the payment product priced by that pack, marks the context active
 * and turns on normalized updates. Every lifecycle override is sealed: it first checks the
 * promotion through GetValidProtomotion and then calls the matching virtual Impl hook, so
 * subclasses only ever see a valid promotion. That check deactivates the context on any failure:
 * triggers off, promotion gone or inactive, or pack missing. Deactivating stops normalized
 * updates, resets the state and raises Deactivated.
 */
using System;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Payments;
using Assets.Core.Model.Gameplay.Triggers;
using Assets.Core.Model.Gameplay.Triggers.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Navigation;
using System.Linq;

namespace Assets.Mobile.ViewModel.Base.Forms.Bank
{
    public class BaseOfferInfoContext : RefreshableContext,
        ISettableContext2<UserTriggerPromotion>
    {
                protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// True once Set has found the promotion, pack and product; reset to false on deactivation.
        /// </summary>
        public readonly BoolProperty IsActive = new BoolProperty();
        /// <summary>
        /// Raised after the state is reset, so handlers already see IsActive false and no product.
        /// </summary>
        public event Action Deactivated;

        /// <summary>
        /// Reference to the held promotion, resolved against the user on each check.
        /// </summary>
        protected UserRef<UserTriggerPromotion> Promotion;
        protected IapProduct Product;
        protected TriggerPack TriggerPack;

        public void Set(UserReadGuard user, UserTriggerPromotion value)
        {
            if (value == null)
            {
                return;
            }

            var promotion = GetValidProtomotion(user);
            // A different promotion that is still active replaces the held one. The old one is
            // deactivated first, which raises Deactivated.
            if (promotion != null && promotion.PromotionId != value.PromotionId && promotion.IsActive)
            {
                Deactivate();
            }

            // The new reference is validated at once; an invalid one deactivates the context and
            // Set stops here.
            var newPromotion = SetValidProtomotion(user, value);
            if (newPromotion == null)
            {
                return;
            }

            TriggerPack = AppModel.Triggers.GetPackById(newPromotion.TriggerPackId);
            if (TriggerPack == null)
            {
                return;
            }

            // The product is the one whose EntityId equals the pack's price pack id. When none
            // matches, the error is logged and IsActive is not set.
            Product = AppModel.Payments.Products.FirstOrDefault(p => p.EntityId == TriggerPack.PricePackId);
            if (Product == null)
            {
                Log.ErrorFormat("Can't find payment product by price pack id = {0}!", TriggerPack.PricePackId);
                return;
            }

            IsActive.Set(true);

            // Subscribe to normalize
            Subscriber.EnableOnNormalized();

            // Marks the context dirty for a refresh with the new promotion.
            MarkAsDirty();
        }

        /// <summary>
        /// Sealed so these two sources are always watched; subclasses add their own in
        /// SubscribeImpl.
        /// </summary>
        protected sealed override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Triggers.OnChanged);
            Subscriber.Enable(AppModel.Payments.OnProductsChange);
            SubscribeImpl(user);
        }

        protected sealed override void Initialize(UserReadGuard user)
        {
            var promotion = GetValidProtomotion(user);
            if (promotion == null)
            {
                return;
            }

            InitializeImpl(user, promotion);
        }

        /// <summary>
        /// Initialize, Refresh and RefreshOnNormalized each validate first. An invalid promotion
        /// skips the hook, and by then the context has already been deactivated.
        /// </summary>
        protected sealed override void Refresh(UserReadGuard user)
        {
            var promotion = GetValidProtomotion(user);
            if (promotion == null)
            {
                return;
            }

            RefreshImpl(user, promotion);
        }

        protected sealed override void RefreshOnNormalized(UserReadGuard user)
        {
            var promotion = GetValidProtomotion(user);
            if (promotion == null)
            {
                return;
            }

            RefreshOnNormalizedImpl(user, promotion);
        }

        protected sealed override void OnEnabled()
        {
            // Normalized updates follow the enabled state of the context.
            Subscriber.EnableOnNormalized();
            OnEnabledImpl();
        }

        protected sealed override void OnDisabled()
        {
            Subscriber.DisableOnNormalized();
            OnDisabledImpl();
        }

        /// <summary>
        /// Extension points for subclasses; each does nothing here.
        /// </summary>
        protected virtual void SubscribeImpl(UserReadGuard user)
        {
        }

        protected virtual void InitializeImpl(UserReadGuard user, UserTriggerPromotion promotion)
        {
        }

        protected virtual void RefreshImpl(UserReadGuard user, UserTriggerPromotion promotion)
        {
        }

        protected virtual void RefreshOnNormalizedImpl(UserReadGuard user, UserTriggerPromotion promotionr)
        {
        }

        protected virtual void OnEnabledImpl()
        {
        }

        protected virtual void OnDisabledImpl()
        {
        }

        public void BuyOffer()
        {
            // With no product, either never set or cleared by deactivation, nothing is bought and
            // an error is logged.
            if (Product == null)
            {
                Log.Error("Payment product is NULL");
                return;
            }

            // Same store check and error popup as a bank item's buy button.
            if (AppModel.Payments.CanMakePurchases())
            {
                AppModel.Payments.PurchaseItem(Product);
            }
            else
            {
                AppViewModel.ErrorAlerts.OpenSync(PopupType.ErrorPopup, new ErrorPopupContextState
                {
                    Message = Localizer.Instance.Localize("forms-bank-purchasesNotAllowed"),
                    Caption = null,
                    ErrorData = null,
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

        /// <summary>
        /// Not a pure query: an invalid promotion deactivates the context as a side effect.
        /// </summary>
        public bool IsProtomotionValid(UserReadGuard user)
        {
            var promotion = GetValidProtomotion(user);
            return promotion != null;
        }

        public UserTriggerPromotion GetValidProtomotion(UserReadGuard user)
        {
            // Checks run in this order: triggers enabled, promotion present and active, trigger
            // pack present. The first failure deactivates the context.
            if (!AppModel.Triggers.Enabled)
            {
                Deactivate();
                return null;
            }

            var p = Promotion.Get(user);
            if (p == null || !p.IsActive)
            {
                Deactivate();
                return null;
            }

            var trigger = AppModel.Triggers.GetPackById(p.TriggerPackId);
            if (trigger == null)
            {
                Deactivate();
                return null;
            }

            return p;
        }

        protected UserTriggerPromotion SetValidProtomotion(UserReadGuard user, UserTriggerPromotion promotion)
        {
            // The held reference is replaced before validating, so a failed check resets the new
            // promotion, not the old one.
            Promotion = UserRef.Make(user, promotion);
            return GetValidProtomotion(user);
        }

        private void Deactivate()
        {
            Subscriber.DisableOnNormalized();
            ResetState();
            if (Deactivated != null)
            {
                Deactivated.Invoke();
            }
        }

        /// <summary>
        /// Clears everything Set filled in; the promotion reference is reset rather than replaced.
        /// </summary>
        private void ResetState()
        {
            IsActive.Set(false);
            Promotion.Reset();
            Product = null;
            TriggerPack = null;
        }
    }
}
