/*
 * Shows one promotion pack in a form, built either as a discount pack from a promotion offer or as
 * an aggressive pack from a quest state, both referenced by the form's State. Refresh copies the
 * back-button flag from State and replaces Pack with a newly built context. When neither source is
 * usable, the form closes itself synchronously and Pack is set to null. Subscribe enables
 * listening to quest-state, payment-product and promotion changes. Pack is reset when the form is
 * disabled.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.PromotionOffers.Data;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Bank;

namespace Assets.Mobile.ViewModel.Base.Forms.PromotionPacks
{
    public class PromotionPackFormContext : FormContext<PromotionPackFormContext.State>
    {
        /// <summary>
        /// Holds the pack shown by the form; it starts as null and is null again after a failed
        /// lookup or once the form is disabled.
        /// </summary>
        public readonly VariableContext<PackContextBase> Pack = new VariableContext<PackContextBase>(null);
        public readonly StringProperty PrefabName = new StringProperty();

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.SetLocalizedValue("forms-aggressivePackForm-title");
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Quests.StatesChanged);
            Subscriber.Enable(AppModel.Payments.OnProductsChange);
            Subscriber.Enable(user.Promotions.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            CanGoBack.Set(CurrentState.ShowBackButton);
            Pack.SetValue(GetPackContext(user));
        }

        private PackContextBase GetPackContext(UserReadGuard user)
        {
            // The promotion offer is checked first, so when State carries both an offer and a
            // quest state, the offer decides the result.
            UserPromotionOffer offer = CurrentState.PromotionOffer.IsNull ? null : CurrentState.PromotionOffer.Get(user);
            if (offer != null)
            {
                if (offer.IsActive)
                {
                    return GetDiscount();
                }
                else
                {
                    // An inactive offer closes the form at once and does not fall back to the
                    // quest-state check below.
                    AppViewModel.Forms.CloseSync();
                    return null;
                }
            }
            
            var state = CurrentState.QuestStateRef.IsNull ? null : CurrentState.QuestStateRef.Get(user);
            // A quest state only counts while its quest is among the user's opened states; a state
            // that is resolved but not opened leads to closing.
            bool stateValid = state != null && user.Quests.OpenedStates.Any(s => s.QuestId == state.QuestId);
            if (state != null && state.StateId != QuestStateId.Completed && stateValid)
            {
                return GetAggressivePack();
            }
            AppViewModel.Forms.CloseSync();
            return null;
        }
        
        /// <summary>
        /// Virtual so derived forms can supply another discount pack; the pack's expiration
        /// callback closes the form with the non-sync Close.
        /// </summary>
        protected virtual DiscountPackContext GetDiscount()
        {
            var pack = new DiscountPackContext();
            pack.Set(new DiscountPackContext.DiscountParams
            {
                PromotionOfferRef = CurrentState.PromotionOffer,
                IsDetailedView = true,
                ColorIndex = CurrentState.ColorIndex,
                ExpirationCallback = AppViewModel.Forms.Close,
            });
            return pack;
        }

        /// <summary>
        /// Virtual like GetDiscount; it passes the stored quest state reference and discount
        /// through unchanged and closes the form when the pack expires.
        /// </summary>
        protected virtual AggressivePackContext GetAggressivePack()
        {
            var pack = new AggressivePackContext();
            pack.Set(new AggressivePackContext.AggressiveParams
            {
                State = CurrentState.QuestStateRef,
                Discount = CurrentState.Discount,
                IsDetailedView = true,
                ColorIndex = CurrentState.ColorIndex,
                ExpirationCallback = AppViewModel.Forms.Close
            });
            return pack;
        }

        protected override void OnDisabled()
        {
            Pack.Reset(true);
        }

        /// <summary>
        /// Input filled in by whoever opens the form; set either PromotionOffer or QuestStateRef,
        /// since an offer always takes precedence.
        /// </summary>
        public class State
        {
            public QuestDepositDiscount Discount;
            public UserRef<QuestState> QuestStateRef;
            public UserRef<UserPromotionOffer> PromotionOffer;
            public bool ShowBackButton;
            public int ColorIndex;
        }
    }
}
