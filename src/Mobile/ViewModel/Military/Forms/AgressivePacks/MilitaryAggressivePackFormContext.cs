/*
 * Fills one pack form from either an active promotion offer, shown through DiscountPack, or a
 * first-deposit quest state, shown through the base AggressivePack, and closes the form when
 * neither applies. Refresh runs on user and promotion changes. An active offer also turns on the
 * normalized subscription, whose refresh closes the form once
 * GlobalEventsHelper.CheckIfTreasureBoxCanBeShown returns false.
 */
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.PromotionOffers.Data;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.AggressivePackItems;
using Assets.Mobile.ViewModel.Base.Forms.Bank;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Military.Forms.AgressivePacks
{
    public class MilitaryAggressivePackFormContext : AggressivePackFormContext
    {
        /// <summary>
        /// The pack of an active promotion offer.
        /// </summary>
        public readonly MilitaryDiscountPackContext DiscountPack = new MilitaryDiscountPackContext();

        /// <summary>
        /// Supplies the Military pack context wherever the base class asks for one.
        /// </summary>
        protected override AggressivePackContext GetAggressivePackContext()
        {
            return new MilitaryAggressivePackContext();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            base.Subscribe(user);

            Subscriber.Enable(user.Promotions.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            CanGoBack.Set(CurrentState.ShowBackButton);
	        
            // An unset offer reference leaves no offer, so the form takes the quest path.
            var promotionOffer = CurrentState.PromotionOffer.IsNull ? null : CurrentState.PromotionOffer.Get(user);
            var promotionOfferIsActive = promotionOffer != null && promotionOffer.IsActive;

            QuestState aggressivePackState = null;
            var completed = false;

            if (!promotionOfferIsActive)
            {
                // Without an explicit quest reference, the user's first deposit state is used.
                aggressivePackState = CurrentState.QuestStateRef.IsNull ? user.Quests.GetFirstDepositState() : CurrentState.QuestStateRef.Get(user);
                var openQest = aggressivePackState == null ? null : user.Quests.OpenedStates.FirstOrDefault(s => s.QuestId == aggressivePackState.QuestId);

                // The pack counts as shown when its state is Completed, or when an opened state
                // exists for the same quest.
                completed = (aggressivePackState != null && aggressivePackState.StateId == QuestStateId.Completed) || openQest != null;
            }
            else
            {
                Subscriber.EnableOnNormalized();
            }

            // Closes synchronously, so no pack is set when the quest state is missing or neither
            // condition above holds.
            if (!promotionOfferIsActive && !completed)
            {
                AppViewModel.Forms.CloseSync();
                return;
            }


            // An active offer is shown by the discount pack.
            if (promotionOfferIsActive)
            {
                // Passes the offer reference from the form state rather than the resolved offer;
                // AggressivePack is left unset on this path.
                DiscountPack.Set(new DiscountPackContext.DiscountParams
                {
                    PromotionOfferRef = CurrentState.PromotionOffer,
                    IsDetailedView = true,
                    ExpirationCallback = AppViewModel.Forms.Close,
                    ColorIndex = CurrentState.ColorIndex
                });
                return;
            }

            // SwitchTrophyItemValues is true here, unlike in the multi-pack list, and the pack's
            // callback closes this form.
            AggressivePack.Set(new AggressivePackContext.Params
                                   {
                                       State = UserRef.Make(user, aggressivePackState),
                                       SwitchTrophyItemValues = true,
                                       Callback = AppViewModel.Forms.Close,
                                       Discount = CurrentState.Discount,
                                       CreatedAsSpecialOffer = CurrentState.CreatedAsSpecialOffer,
                                       ColorIndex = CurrentState.ColorIndex
                                   });
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            if (GlobalEventsHelper.CheckIfTreasureBoxCanBeShown(user))
            {
                return;
            }
            
            // Turns the normalized subscription off before closing, so it does not fire again.
            Subscriber.DisableOnNormalized();
            Close();
        }
    }
}
