/*
 * Builds the bank's pack lists for discount promotions and first-deposit aggressive packs, then
 * decides which section is filled first. Both list builders give each pack a color index from a
 * counter they share. When ShouldScrollToPack matches a pack, that pack moves to the front of its
 * list, FirstSiblingType records its section and CurrentState is cleared. SetOffers then fills the
 * two lists in the order FirstSiblingType selects. Each list is filled with military pack
 * contexts.
 */
namespace Assets.Mobile.ViewModel.Military.Forms.Bank
{
    using System.Collections.Generic;
    using Assets.Core.Model.Common.Collections;
    using Assets.Core.Model.Gameplay;
    using Assets.Core.Model.Gameplay.PromotionOffers.Data;
    using Assets.Core.Model.Gameplay.Quests.Data;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Mobile.ViewModel.Base.Forms.Bank;
    using Assets.Mobile.ViewModel.Military.Forms.AgressivePacks;


    public class MilitaryBankContext : BankContext
    {
        /// <summary>
        /// Starts as Trigger, which SetOffers orders the same way as Discounts.
        /// </summary>
        public readonly IntProperty FirstSiblingType = new IntProperty((int)FirstSibling.Trigger);

        public MilitaryBankContext()
        {
        }

        protected override void OnEnabled()
        {
            // The pack-found flag is reset each time the context is enabled, when a state exists.
            if (CurrentState != null)
            {
                CurrentState.IsPackFound = false;
            }
        }

        protected override List<DiscountPackContext.DiscountParams> GetDiscountParams(UserReadGuard user)
        {
            List<UserPromotionOffer> offers = user.Promotions.GetDiscountPromotions();

            // A null or empty offer list clears the discount items and returns null rather than an
            // empty list.
            if (offers.IsNullOrEmpty())
            {
                DiscountItems.Clear();

                return null;
            }

            // Duplicates by product are removed and the offers are sorted before the loop, so
            // color indices follow the sorted order.
            OfferPacksHelper.RemovePacksWithSameProduct(offers);
            OfferPacksHelper.SortOffersList(offers);

            var discountParams = new List<DiscountPackContext.DiscountParams>();

            for (var i = 0; i < offers.Count; i++)
            {
                UserPromotionOffer offer = offers[i];

                // The color cycles through six values; a counter of 7 gives index 1 and leaves the
                // counter at 8.
                var param = new DiscountPackContext.DiscountParams
                {
                    PromotionOfferRef = UserRef.Make(user, offer),
                    IsDetailedView = false,
                    ExpirationCallback = MarkAsDirty,
                    RefreshContext = true,
                    ColorIndex = PacksCounter++ % 6
                };

                // The pack to scroll to is inserted at index 0, and CurrentState is cleared right
                // after the match.
                if (ShouldScrollToPack(user, offer))
                {
                    FirstSiblingType.Set((int)FirstSibling.Discounts);
                    CurrentState.Clear();

                    discountParams.Insert(0, param);
                }
                else
                {
                    discountParams.Add(param);
                }
            }

            return discountParams;
        }

        protected override List<AggressivePackContext.AggressiveParams> GetAgressivePacks(UserReadGuard user)
        {
            List<QuestState> states = user.Quests.GetFirstDepositStates();

            // Only the count is checked here; an empty list clears the aggressive items and
            // returns null.
            if (states.Count == 0)
            {
                AggressiveItems.Clear();

                return null;
            }

            // Skin items are filtered out of the states before parameters are built.
            OfferPacksHelper.RemoveSkinItems(user, states);

            var aggressiveParams = new List<AggressivePackContext.AggressiveParams>();

            for (var i = 0; i < states.Count; i++)
            {
                QuestState state = states[i];

                var param = new AggressivePackContext.AggressiveParams
                {
                    State = UserRef.Make(user, state),
                    IsDetailedView = false,
                    ExpirationCallback = MarkAsDirty,
                    RefreshContext = true,
                    ColorIndex = PacksCounter++ % 6
                };

                // Same front insertion as for discounts, but it records the aggressive section
                // instead.
                if (ShouldScrollToPack(user, state))
                {
                    FirstSiblingType.Set((int)FirstSibling.AggressivePacks);
                    CurrentState.Clear();

                    aggressiveParams.Insert(0, param);
                }
                else
                {
                    aggressiveParams.Add(param);
                }
            }

            return aggressiveParams;
        }

        protected override void SetOffers(List<DiscountPackContext.DiscountParams> discountParams, List<AggressivePackContext.AggressiveParams> aggressiveParams)
        {
            // The branches differ only in which list is set first; Trigger falls through with
            // Discounts.
            switch ((FirstSibling)FirstSiblingType.Value)
            {
                case FirstSibling.Trigger:
                case FirstSibling.Discounts:
                    DiscountItems.GetSetter(discountParams).Set<MilitaryDiscountPackContext>();
                    AggressiveItems.GetSetter(aggressiveParams).Set<MilitaryAggressivePackContext>();
                    break;
                case FirstSibling.AggressivePacks:
                    AggressiveItems.GetSetter(aggressiveParams).Set<MilitaryAggressivePackContext>();
                    DiscountItems.GetSetter(discountParams).Set<MilitaryDiscountPackContext>();
                    break;
            }
        }

        /// <summary>
        /// Trigger is the starting value, used before any pack has been matched for scrolling.
        /// </summary>
        private enum FirstSibling : int
        {
            Trigger = -1,
            Discounts = 0,
            AggressivePacks = 1,
        }
    }
}
