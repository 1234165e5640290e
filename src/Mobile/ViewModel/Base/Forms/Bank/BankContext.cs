using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Bluelight.Data;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Bank
{
    /// <summary>
    /// Bank form view model. It lists currency packs and offers, and on close it reports a visit
    /// that ended without a purchase.
    /// </summary>
    public class BankContext : FormContext
    {
        public readonly BoolProperty ShowSpecialOffer = new BoolProperty();

        public readonly BoolProperty ShowBanner = new BoolProperty();
        public readonly BoolProperty ShowTriggerOffer = new BoolProperty();

        public readonly AggressivePackContext SpecialOffer = new AggressivePackContext();
        public readonly OfferInfoContext TriggerOffer = new OfferInfoContext();
        public readonly AttackDefenseBoostItemOfferContext AttackDefenseBoostItemOffer = new AttackDefenseBoostItemOfferContext();
        public readonly ContextList<BankItem> BankItems = new ContextList<BankItem>();
        public readonly ContextList<AggressivePackContext> Items = new ContextList<AggressivePackContext>();
        public readonly ContextList<BlueLightItemContext> BlueLight = new ContextList<BlueLightItemContext>();
        public readonly BoolProperty ResetCamera = new BoolProperty();

        /// <summary>
        /// Latest deposit time found when the form was initialized. It stays null when the user had
        /// no deposits then, and OnBankFormClosed compares against it.
        /// </summary>
        private DateTime? _lastDepositTime;

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.SetLocalizedValue("forms-bank-headerTitle");
            if (user.Stats.Deposits != null && user.Stats.Deposits.Count > 0)
            {
                _lastDepositTime = user.Stats.Deposits.Max(d => d.Time);
            }
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Quests.AggressiveStatesChanged);
            Subscriber.Enable(AppModel.Payments.OnProductsChange);
            Subscriber.Enable(user.Quests.DiscountStatesChanged);
            Subscriber.Enable<BluelightState>(user.Bluelight.OnChanged);
            Subscriber.Enable(user.Triggers.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            BankItems.Set(AppModel.Payments.GetVisibleProducts(user));

            if (AppModel.Settings.Features.AggressivePacks.Enabled)
            {
                // List colors start at 1 because ColorIndex 0 is used by the special offer below.
                Items.Set(user.Quests.GetFirstDepositStates().Select((item, index) => new AggressivePackContext.Params
                {
                    State = UserRef.Make(user, item),
                    SwitchTrophyItemValues = false,
                    Callback = MarkAsDirty,
                    ColorIndex = index + 1
                }));
            }

            BlueLight.Set(user, GlobalEventsHelper.GetBlueLightStates(user, false, MarkAsDirty));
            if (AppModel.Settings.Features.TriggersEnabled)
            {
                var promotion = user.Triggers.GetActivePromotion();
                if (promotion != null && promotion.IsActive)
                {
                    TriggerOffer.Set(user, promotion);
                    if (TriggerOffer.IsActive)
                    {
                        // Removed again in OnTriggerOfferDeactivated, which also forces a refresh
                        // so the offer and banner update.
                        TriggerOffer.Deactivated += OnTriggerOfferDeactivated;
                    }
                }
            }
            // The banner appears only when no other offer of any kind is shown.
            ShowBanner.Set(Items.Count == 0 &&
                           user.GlobalEvents.GiftDiscount == null &&
                           BlueLight.Count == 0 &&
                           !TriggerOffer.IsActive && !AttackDefenseBoostItemOfferHelper.CheckIsOfferActive(user));

            //special offer
            if (user.GlobalEvents.GiftDiscount == null)
            {
                ShowSpecialOffer.Set(false);
                return;
            }

            var offer = new UserRef<QuestState>(user, user.GlobalEvents.GiftDiscount);
            var offerState = offer.Get(user);
            if (offerState == null)
            {
                return;
            }

            var offerDiscount = AppModel.Payments.GetDiscountPackByOs(offerState.DiscountItems);
            int offerAttemptsCount = 0;
            if (user.Quests.DiscountData != null && user.Quests.DiscountData.DiscountsLeftByPrototypeId != null)
                user.Quests.DiscountData.DiscountsLeftByPrototypeId.TryGetValue(offerState.PrototypeId, out offerAttemptsCount);

            // Built with no callback and RefreshContext false, unlike the list items above.
            SpecialOffer.Set(new AggressivePackContext.Params
            {
                State = UserRef.Make(user, user.GlobalEvents.GiftDiscount),
                SwitchTrophyItemValues = false,
                Callback = null,
                Discount = offerDiscount,
                RefreshContext = false,
                CreatedAsSpecialOffer = true,
                ColorIndex = 0
            });
            ShowSpecialOffer.Set(true);
        }

        public void OnBankFormClosed()
        {
            bool purchaseMade = false;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (user.Stats.Deposits != null && user.Stats.Deposits.Count > 0)
                {
                    // With no deposits at open, any deposit now counts as a purchase. Otherwise
                    // only a deposit later than the recorded maximum counts, e.g. max 10:00 and a
                    // new 10:05 deposit.
                    purchaseMade = !_lastDepositTime.HasValue || user.Stats.Deposits.Any(d => _lastDepositTime.HasValue && d.Time > _lastDepositTime.Value);
                }
            }
            if (!purchaseMade && AppModel.Settings.Features.TriggersEnabled)
            {
                // Sent only when triggers are enabled and no purchase was detected during this
                // visit.
                AppModel.Triggers.NoPurchaseBankVisit();
            }
        }

        private void OnTriggerOfferDeactivated()
        {
            // Unsubscribing first means one deactivation causes only one refresh.
            TriggerOffer.Deactivated -= OnTriggerOfferDeactivated;
            MarkAsDirty();
        }
    }
}
