/*
 * Builds the bank form's view model. Refresh fills the product list, the discount and
 * first-deposit pack lists, the bluelight items, the trigger offer and the gift-discount special
 * offer, and decides whether the fallback banner shows. Discount packs are built before
 * first-deposit packs and share one colour counter and one scroll request in the form state. The
 * first pack that matches the request moves to the front of its list and the request is then
 * cleared, so later packs in either list keep their order. Initialize records the latest deposit
 * time, which OnBankFormClosed uses to tell whether a purchase happened while the form was open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Bluelight.Data;
using Assets.Core.Model.Gameplay.PromotionOffers.Data;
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
    /// that ended without a purchase. A state may ask for one pack to be scrolled to; that pack is
    /// put first in its list.
    /// </summary>
    public class BankContext : FormContext<BankContext.State>
    {
        /// <summary>
        /// True only when the user has a gift discount whose quest state still resolves; Refresh
        /// then fills SpecialOffer.
        /// </summary>
        public readonly BoolProperty ShowSpecialOffer = new BoolProperty();

        /// <summary>
        /// Fallback shown only when the form has no offer of any kind to list; Refresh works out
        /// the condition.
        /// </summary>
        public readonly BoolProperty ShowBanner = new BoolProperty();
        public readonly BoolProperty ShowTriggerOffer = new BoolProperty();

        public readonly AggressivePackContext SpecialOffer = new AggressivePackContext();
        public readonly OfferInfoContext TriggerOffer = new OfferInfoContext();
        public readonly AttackDefenseBoostItemOfferContext AttackDefenseBoostItemOffer = new AttackDefenseBoostItemOfferContext();
        public readonly ContextList<BankItem> BankItems = new ContextList<BankItem>();
        public readonly ContextList<DiscountPackContext> DiscountItems = new ContextList<DiscountPackContext>();
        public readonly ContextList<AggressivePackContext> AggressiveItems = new ContextList<AggressivePackContext>();
        public readonly ContextList<BlueLightItemContext> BlueLight = new ContextList<BlueLightItemContext>();
        public readonly BoolProperty ResetCamera = new BoolProperty();

        /// <summary>
        /// Latest deposit time when the form was initialized, or null if the user had no deposits
        /// then; OnBankFormClosed compares against it.
        /// </summary>
        private DateTime? _lastDepositTime;

        /// <summary>
        /// Colour counter of the packs of one refresh; each pack takes the next colour.
        /// </summary>
        protected int PacksCounter;

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.SetLocalizedValue("forms-bank-headerTitle");
            if (user.Stats.Deposits != null && user.Stats.Deposits.Count > 0)
            {
                // Only the newest time is kept: any deposit later than it counts as a purchase
                // made during this visit.
                _lastDepositTime = user.Stats.Deposits.Max(d => d.Time);
            }
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // Each source Refresh reads is watched: first-deposit and discount quest states,
            // payment products, promotions, bluelight and triggers.
            Subscriber.Enable(user.Quests.AggressiveStatesChanged);
            Subscriber.Enable(AppModel.Payments.OnProductsChange);
            Subscriber.Enable(user.Quests.DiscountStatesChanged);
            Subscriber.Enable(user.Promotions.OnChanged);
            Subscriber.Enable<BluelightState>(user.Bluelight.OnChanged);
            Subscriber.Enable(user.Triggers.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            BankItems.Set(AppModel.Payments.GetVisibleProducts(user));

            // Reset so each refresh numbers packs from 1 again. Discount packs are numbered first
            // and first-deposit packs continue after them: two discounts get 1 and 2, then three
            // first-deposit packs get 3, 4 and 5. Number 0 is left for the special offer.
            PacksCounter = 0;
            // Discount packs must be built first, because a scroll match found there clears the
            // request before the first-deposit packs are checked. With the feature off, the
            // first-deposit list is passed on as null.
            var discountParams = GetDiscountParams(user);
            var aggressiveParams = AppModel.Settings.Features.AggressivePacks.Enabled ? GetAgressivePacks(user) : null;
            SetOffers(discountParams, aggressiveParams);

            BlueLight.Set(user, GlobalEventsHelper.GetBlueLightStates(user, false, MarkAsDirty));
            // The trigger offer is filled only when triggers are enabled and the active promotion
            // is still active.
            if (AppModel.Settings.Features.TriggersEnabled)
            {
                var promotion = user.Triggers.GetActivePromotion();
                if (promotion != null && promotion.IsActive)
                {
                    TriggerOffer.Set(user, promotion);
                    // Set can leave the offer inactive when no trigger pack or product is found,
                    // so the handler is attached only after it succeeds. The handler detaches
                    // itself and marks the form dirty.
                    if (TriggerOffer.IsActive)
                    {
                        TriggerOffer.Deactivated += OnTriggerOfferDeactivated;
                    }
                }
            }
            // The banner is the fallback for an otherwise empty form. Any first-deposit or
            // discount pack, gift discount, bluelight item, active trigger offer or active boost
            // offer hides it.
            ShowBanner.Set(AggressiveItems.Count == 0 && DiscountItems.Count == 0 &&
                           user.GlobalEvents.GiftDiscount == null &&
                           BlueLight.Count == 0 &&
                           !TriggerOffer.IsActive && !AttackDefenseBoostItemOfferHelper.CheckIsOfferActive(user));

            //special offer
            if (user.GlobalEvents.GiftDiscount == null)
            {
                // Without a gift discount the special offer is hidden and Refresh ends here.
                ShowSpecialOffer.Set(false);
                return;
            }

            // The gift discount is resolved to its current quest state. If it no longer resolves,
            // Refresh ends and ShowSpecialOffer keeps its previous value.
            var offer = new UserRef<QuestState>(user, user.GlobalEvents.GiftDiscount);
            var offerState = offer.Get(user);
            if (offerState == null)
            {
                return;
            }

            // The discount pack is looked up from the discount items of the quest state.
            var offerDiscount = AppModel.Payments.GetDiscountPackByOs(offerState.DiscountItems);
            int offerAttemptsCount = 0;
            if (user.Quests.DiscountData != null && user.Quests.DiscountData.DiscountsLeftByPrototypeId != null)
                user.Quests.DiscountData.DiscountsLeftByPrototypeId.TryGetValue(offerState.PrototypeId, out offerAttemptsCount);

            // ColorIndex 0 keeps the special offer apart from the numbered packs, which start at
            // 1.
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

        /// <summary>
        /// The discount offers, newest pack of each product only, sorted by worth. Null (and the
        /// list emptied) when there are none.
        /// </summary>
        protected virtual List<DiscountPackContext.DiscountParams> GetDiscountParams(UserReadGuard user)
        {
            List<UserPromotionOffer> offers = user.Promotions.GetDiscountPromotions();
            if (offers.IsNullOrEmpty())
            {
                DiscountItems.Clear();
                return null;
            }

            // Duplicates are removed and the list is sorted in place before colours are handed
            // out, so colour numbers follow the sorted order.
            OfferPacksHelper.RemovePacksWithSameProduct(offers);
            OfferPacksHelper.SortOffersList(offers);

            var result = new List<DiscountPackContext.DiscountParams>();
            foreach (var offer in offers)
            {
                var param = new DiscountPackContext.DiscountParams
                {
                    PromotionOfferRef = UserRef.Make(user, offer),
                    ExpirationCallback = MarkAsDirty,
                    RefreshContext = true,
                    ColorIndex = ++PacksCounter
                };
                // A matching pack goes to the front and Clear switches the request off, so at most
                // one pack across both lists is moved. The moved pack keeps the colour of its
                // sorted position.
                if (ShouldScrollToPack(user, offer))
                {
                    CurrentState.Clear();
                    result.Insert(0, param);
                }
                else
                    result.Add(param);
            }
            return result;
        }

        /// <summary>
        /// The first-deposit packs. Colours start at 1 because ColorIndex 0 is used by the special
        /// offer. Null (and the list emptied) when there are none.
        /// </summary>
        protected virtual List<AggressivePackContext.AggressiveParams> GetAgressivePacks(UserReadGuard user)
        {
            List<QuestState> states = user.Quests.GetFirstDepositStates();
            if (states.IsNullOrEmpty())
            {
                AggressiveItems.Clear();
                return null;
            }

            var result = new List<AggressivePackContext.AggressiveParams>();
            foreach (var state in states)
            {
                var param = new AggressivePackContext.AggressiveParams
                {
                    State = UserRef.Make(user, state),
                    ExpirationCallback = MarkAsDirty,
                    RefreshContext = true,
                    ColorIndex = ++PacksCounter
                };
                // Same rule as for discounts. If a discount pack already met a SkinTypeId request,
                // the request is None by now and no first-deposit pack moves.
                if (ShouldScrollToPack(user, state))
                {
                    CurrentState.Clear();
                    result.Insert(0, param);
                }
                else
                    result.Add(param);
            }
            return result;
        }

        protected virtual void SetOffers(List<DiscountPackContext.DiscountParams> discountParams, List<AggressivePackContext.AggressiveParams> aggressiveParams)
        {
            // Both visible lists are rebuilt from the params; a source with no packs passes null.
            DiscountItems.GetSetter(discountParams).Set<DiscountPackContext>();
            AggressiveItems.GetSetter(aggressiveParams).Set<AggressivePackContext>();
        }

        /// <summary>
        /// Whether the state asks to scroll to this discount offer: any discount for Discounts, an
        /// offer with the skin for SkinTypeId.
        /// </summary>
        protected bool ShouldScrollToPack(UserReadGuard user, UserPromotionOffer offer)
        {
            // No form state means no scroll request.
            if (CurrentState == null)
                return false;

            switch (CurrentState.ScrollTo)
            {
                case ScrollToType.Discounts:
                    // Any discount offer matches, so the first one in sorted order is taken and
                    // the order stays the same.
                    return true;
                case ScrollToType.SkinTypeId:
                    // The offer's prize is converted to a user prize. An offer whose prize does
                    // not convert never matches.
                    var prize = OfferPacksHelper.ConvertToUserPrize(offer.Prize);
                    return prize != null && prize.ContainsSkin(CurrentState.SkinTypeId);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Whether the state asks to scroll to this first-deposit pack: one shown on login for
        /// ActiveFirstDeposit, a pack with the skin for SkinTypeId.
        /// </summary>
        protected bool ShouldScrollToPack(UserReadGuard user, QuestState state)
        {
            if (CurrentState == null)
                return false;

            switch (CurrentState.ScrollTo)
            {
                case ScrollToType.ActiveFirstDeposit:
                    // Matches a pack whose first-deposit completion is set to show on login; a
                    // pack with no such completion does not match.
                    var completion = user.Quests.GetCompletion(state, c => c.ByFirstDeposit != null);
                    return completion != null && completion.ByFirstDeposit.ShowOnLogin;
                case ScrollToType.SkinTypeId:
                    // Bonuses come from the pack's quest and its state; none means no match.
                    var bonuses = user.Quests.GetBonuses(user.Quests[state.QuestId], state);
                    return bonuses != null && bonuses.ContainsSkin(CurrentState.SkinTypeId);
                default:
                    return false;
            }
        }

        public void OnBankFormClosed()
        {
            // A purchase counts when deposits exist now and either none existed at Initialize or
            // one is newer than the recorded time. For example, with a latest deposit at 10:00
            // when the form opened, a 10:05 deposit means a purchase; no deposits at all means
            // none.
            bool purchaseMade = false;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (user.Stats.Deposits != null && user.Stats.Deposits.Count > 0)
                {
                    purchaseMade = !_lastDepositTime.HasValue || user.Stats.Deposits.Any(d => _lastDepositTime.HasValue && d.Time > _lastDepositTime.Value);
                }
            }
            // Only a visit without a purchase is reported to the trigger system, and only when
            // triggers are enabled.
            if (!purchaseMade && AppModel.Settings.Features.TriggersEnabled)
            {
                AppModel.Triggers.NoPurchaseBankVisit();
            }
        }

        private void OnTriggerOfferDeactivated()
        {
            // The handler is removed before MarkAsDirty, so a later Refresh can attach it again
            // for a new offer.
            TriggerOffer.Deactivated -= OnTriggerOfferDeactivated;
            MarkAsDirty();
        }

        /// <summary>
        /// Discounts applies only to discount offers, ActiveFirstDeposit only to first-deposit
        /// packs, and SkinTypeId to both. None matches nothing.
        /// </summary>
        public enum ScrollToType
        {
            None,
            Discounts,
            ActiveFirstDeposit,
            SkinTypeId
        }

        /// <summary>
        /// Form state naming the pack to bring to the front; the first match in Refresh uses it up.
        /// </summary>
        public class State
        {
            /// <summary>
            /// Skin to look for; read only when ScrollTo is SkinTypeId.
            /// </summary>
            public int SkinTypeId;
            public ScrollToType ScrollTo;
            /// <summary>
            /// Set once the pack to scroll to has been put first.
            /// </summary>
            public bool IsPackFound;

            /// <summary>
            /// No scroll request: ScrollTo stays None.
            /// </summary>
            public State()
            {
            }

            public State(int skinTypeId = 0, ScrollToType scrollTo = ScrollToType.None)
            {
                SkinTypeId = skinTypeId;
                ScrollTo = scrollTo;
            }

            /// <summary>
            /// The pack has been found: later packs are not moved.
            /// </summary>
            public void Clear()
            {
                ScrollTo = ScrollToType.None;
                SkinTypeId = 0;
                IsPackFound = true;
            }
        }
    }
}
