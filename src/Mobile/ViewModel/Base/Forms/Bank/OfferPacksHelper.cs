/*
 * Shared helpers for promotion pack lists and pack contents. One group filters pack contents for a
 * user: it drops temporary worker trophies the user can no longer use, and quest states whose
 * prizes hold a skin the user already has. Another group works on offer lists: it keeps only the
 * newest offer per store product and sorts offers by the gold they are worth in total. It also
 * merges a two-part prize into one prize, opens the purchase success alert, and provides comparers
 * for ordering trophies by weight or promotion order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Logging;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.PromotionOffers.Data;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Bank
{
	public static class OfferPacksHelper
	{
		public const int MilitaryColorsCount = 6;
		public const int SfmColorsCount = 5;

		/// <summary>
		/// Trophy types that RemoveTemporaryWorkers checks; only the three temporary worker types
		/// have removal rules, and the other listed types are always kept.
		/// </summary>
		public static readonly Types[] PrimaryPackItems = new[]
		                                            {
			                                            Types.TemporalBreaker,
			                                            Types.TemporalResearcher,
			                                            Types.TemporalWorker,
			                                            Types.SectorSkin,
														Types.Shields,
			                                            Types.SectorTeleport
		                                            };

        /// <summary>
        /// Works on a copied array so removing from trophyParams while looping is allowed. A
        /// temporary worker trophy is removed when its worker limit is reached or the user already
        /// holds either of two specific black market items for that kind.
        /// </summary>
        public static void RemoveTemporaryWorkers(UserReadGuard user, List<Parameters> trophyParams)
        {
            var items = trophyParams.Where(tp => PrimaryPackItems.Contains(tp.Trophy)).ToArray();
            foreach (var it in items)
                switch (it.Trophy)
                {
                    case Types.TemporalBreaker:
                        if (user.InventoryDestroyers.MaxAdditionalDestroyersCountReached() ||
                            user.BlackMarket.HasItems(7002) ||
                            user.BlackMarket.HasItems(7004))
                        {
                            trophyParams.Remove(it);
                        }
                        break;
                    case Types.TemporalResearcher:
                        if (user.Researchers.MaxAdditionalResearchersCountReached() ||
                            user.BlackMarket.HasItems(7001) ||
                            user.BlackMarket.HasItems(7003))
                        {
                            trophyParams.Remove(it);
                        }
                        break;
                    case Types.TemporalWorker:
                        if (user.Workers.MaxAdditionalWorkersCountReached() ||
                            user.BlackMarket.HasItems(7000) ||
                            user.BlackMarket.HasItems(7005))
                        {
                            trophyParams.Remove(it);
                        }
                        break;
                }
        }

        /// <summary>
        /// Does nothing when the sector has no skin data. Otherwise it removes quest states whose
        /// prize holds the sector's current skin or any temporarily bought skin; states without a
        /// prize are kept.
        /// </summary>
        public static void RemoveSkinItems(UserReadGuard user, List<QuestState> states)
		{
            if (user.Sector.SkinData == null) 
				return;

            states.RemoveAll(s =>
            {
                var quest = user.Quests[s.QuestId];
                var userPrize = user.Quests.GetBonuses(quest, s);
                if (userPrize == null) 
					return false;

                // A null list of bought skin boxes counts as empty.
                var boughtSkins = user.Sector.GetTemporarlySkinBoxes() ?? new List<TemporarySkinBox>();

                return userPrize.ContainsSkin(user.Sector.SkinData.CurrentSkinTypeId) ||
                       boughtSkins.Any(bought => userPrize.ContainsSkin(bought.Skin.SkinTypeId));
            });
        }

		/// <summary>
		/// Returns false when no temporary skin helper is registered.
		/// </summary>
		private static bool CheckBoughtSkins(UserReadGuard user, UserPrize bonuses)
		{
			return AppViewModel<ITemporarySectorSkinHelper>.Impl != null &&
				   AppViewModel<ITemporarySectorSkinHelper>.Impl.GetBoughtSkins(user)
                       .Any(bought => bonuses.ContainsSkin(bought.Skin.SkinTypeId));
		}

		/// <summary>
		/// Returns null when both parts are null, the only part present when there is one, and the
		/// merged prize when both are present.
		/// </summary>
		public static UserPrize ConvertToUserPrize(UnitedPrize unitedPrize)
		{
			if (unitedPrize == null) 
				return null;

			UserPrize prize = null;
			if (unitedPrize.PrimaryPrize != null)
				prize = unitedPrize.PrimaryPrize;
			if (unitedPrize.SecondaryPrize != null)
				prize = prize != null ? prize.Merge(unitedPrize.SecondaryPrize) : unitedPrize.SecondaryPrize;
			return prize;
		}

		/// <summary>
		/// Shows a cancellable OK alert with the localized purchase message.
		/// </summary>
		public static void OpenPurchaseSuccessfulAlert(UserReadGuard userReadGuard)
		{
			AppViewModel.Alerts.Open(PopupType.AlertPopup, new AlertPopupContextState
			{
				Buttons = DialogResult.Ok,
				IsCancellable = true,
				Message = Localizer.Instance.Localize("bankForm-promotionPacks-onBoughtMessage")
			});
		}

		/// <summary>
		/// This method will eject packs with similar products 
		/// It will leave only recently added pack with product, all other packs, with same product but added early, 
		/// will be removed from list.
		/// </summary>
		/// <param name="offers">Active packs for show in offers list</param>
		public static void RemovePacksWithSameProduct(List<UserPromotionOffer> offers)
		{
			//search relative products for every offer and group it by product id 
			var groups = offers.GroupBy(offer =>
			{
				// Offers whose price id matches no product all share the empty-string key, so they
				// are deduplicated against each other as well.
				var product = AppModel.Payments.Products.FirstOrDefault(p => p.EntityId == offer.PriceId);
				return product != null ? product.ProductId : string.Empty;
			});

			var groupsWithCountMoreThanOneOffer = groups.Where(g => g.Count() > 1); //filter groups with summary count packs more than 1
			var itemsInGroups = groupsWithCountMoreThanOneOffer.SelectMany(grouping =>
				grouping.OrderByDescending(offer => offer.GivenTime).Skip(1)); //eject packs from every group and skip last added pack
			var offersToDelete = itemsInGroups.ToList();

			//and delete groups: all packs that was skipped
			offers.RemoveAll(offer => offersToDelete.Contains(offer));
		}

        /// <summary>
        /// The comparer compares the second offer's cost to the first's, so offers end up ordered
        /// by descending gold value. List.Sort is not stable, so offers of equal value may change
        /// order.
        /// </summary>
        public static void SortOffersList(List<UserPromotionOffer> offers)
        {
            offers.Sort((offer, promotionOffer) =>
            {
                var actualOfferCost = GetOfferGoldMoneyCost(promotionOffer);
                var prevOfferCost = GetOfferGoldMoneyCost(offer);
                return actualOfferCost.CompareTo(prevOfferCost);
            });
        }

        /// <summary>
        /// We will calculate gold cost for gold money that will gain playr after buying pack and
        /// for boosters, that will be given after buying pack
        /// </summary>
        /// <param name="offer">Pack that contains gold money</param>
        /// <returns>Total count of gold money for one pack (we will use it for sorting in pack list)</returns>
        private static double GetOfferGoldMoneyCost(UserPromotionOffer offer)
        {
            // Example: an offer price of 100 gold, a product giving 500 and a primary prize of 50
            // gold add up to 650.
            double goldMoneyCount = offer.GoldMoneyPrice;
            var goldMoneyPrice = AppModel.Payments.Products.FirstOrDefault(p => p.EntityId == offer.PriceId);
            if (goldMoneyPrice != null)
                goldMoneyCount += goldMoneyPrice.GoldMoney;

            if (offer.Prize != null)
            {
                // Each prize part counts only when it and its resources exist and its gold is
                // positive.
                if (offer.Prize.PrimaryPrize != null && offer.Prize.PrimaryPrize.Resources != null &&
                    offer.Prize.PrimaryPrize.Resources.GoldMoney > 0)
                {
                    goldMoneyCount += offer.Prize.PrimaryPrize.Resources.GoldMoney;
                }
                if (offer.Prize.SecondaryPrize != null && offer.Prize.SecondaryPrize.Resources != null &&
                    offer.Prize.SecondaryPrize.Resources.GoldMoney > 0)
                {
                    goldMoneyCount += offer.Prize.SecondaryPrize.Resources.GoldMoney;
                }
            }

            return goldMoneyCount;
        }

        public class TrophyWeightsComparer : IComparer<Parameters>
        {
            /// <summary>
            /// Orders trophies from highest weight to lowest.
            /// </summary>
            public int Compare(Parameters x, Parameters y)
            {
                return y.Weight.CompareTo(x.Weight);
            }
        }

        public class TrophyOrderComparer : IComparer<Parameters>
        {
            /// <summary>
            /// Orders trophies from lowest promotion order to highest.
            /// </summary>
            public int Compare(Parameters x, Parameters y)
            {
                return x.PromotionOrder.CompareTo(y.PromotionOrder);
            }
        }
	}
}
