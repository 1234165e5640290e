/*
 * Read-only queries over the promotion offers stored in a user's game data, used as the base of
 * UserPromotionWrapper. Every lookup goes through PromotionData and HasPromotions, so a missing
 * data block or an empty offer list yields null rather than an empty list. Active offers are
 * filtered by IsActive and, where a type is given, by offer type. The intersection methods match
 * those offers' primary and secondary prizes against black market item ids.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.PromotionOffers.Data;
using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.PromotionOffers;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.PromotionOffers
{
	public class UserPromotionWrapperReadOnly
	{
		public UserEvent OnChanged = new UserEvent("PromotionWrapper.OnChanged");
		protected UserGameData GameData;
		protected UserWrapper User;

		protected UserPromotionWrapperReadOnly(User user, UserWrapper userWrapper)
		{
			GameData = user.GameData.MustBeUpdatable();
			User = userWrapper;
		}

		protected UserPromotionOfferData PromotionData
		{
			get { return GameData.PromotionOfferData; }
		}

		protected bool HasPromotions
		{
			get { return PromotionData != null && !PromotionData.PromotionOffers.IsNullOrEmpty(); }
		}

		public List<UserPromotionOffer> GetDiscountPromotions()
		{
			return GetActivePromotions(PromotionOfferTypeId.AgrressiveDiscounts);
		}

		public List<UserPromotionOffer> GetTriggerPromotions()
		{
			return GetActivePromotions(PromotionOfferTypeId.Trigger);
		}

		public int? GetPromotionIntersectionItem(List<int> blackMarketItems, PromotionOfferTypeId promotionTypeId)
		{
			if (blackMarketItems.IsNullOrEmpty()) return null;

			List<UserPromotionOffer> promotions = GetActivePromotions(promotionTypeId);

			if (promotions.IsNullOrEmpty()) return null;

			// The first match wins in offer order, then item order: with items [5, 9] and a first
			// offer that contains only 9, the result is 9 even if a later offer contains 5.
			foreach (UserPromotionOffer promotion in promotions.Where(p => p.Prize != null))
			{
				UnitedPrize prize = promotion.Prize;
				foreach (int blackMarketId in blackMarketItems)
				{
					if (prize.PrimaryPrize != null && prize.PrimaryPrize.ContainBlackMarketItem(blackMarketId))
					{
						return blackMarketId;
					}

					if (prize.SecondaryPrize != null && prize.SecondaryPrize.ContainBlackMarketItem(blackMarketId))
					{
						return blackMarketId;
					}
				}
			}
			return null;
		}
		 
		public int? GetPromotionIntersectionItem(int blackMarketItemId, PromotionOfferTypeId promotionTypeId)
		{
			List<UserPromotionOffer> promotions = GetActivePromotions(promotionTypeId);

			if (promotions.IsNullOrEmpty()) return null;

			foreach (UserPromotionOffer promotion in promotions.Where(p => p.Prize != null))
			{
				UnitedPrize prize = promotion.Prize;
				if (prize.PrimaryPrize != null && prize.PrimaryPrize.ContainBlackMarketItem(blackMarketItemId))
				{
					return blackMarketItemId;
				}

				if (prize.SecondaryPrize != null && prize.SecondaryPrize.ContainBlackMarketItem(blackMarketItemId))
				{
					return blackMarketItemId;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Returns null, not an empty list, when there are no offers; a non-null result can still
		/// be empty if none match, so callers test with IsNullOrEmpty.
		/// </summary>
		private List<UserPromotionOffer> GetActivePromotions(PromotionOfferTypeId typeId)
		{
			return !HasPromotions
				? null
				: PromotionData.PromotionOffers
					.Where(offer => offer.IsActive && offer.TypeId == typeId)
					.ToList();
		}

		protected List<UserPromotionOffer> GetActivePromotions()
		{
			return !HasPromotions
				? null
				: PromotionData.PromotionOffers
					.Where(offer => offer.IsActive)
					.ToList();
		}

		/// <summary>
		/// Picks the first offer whose OfferId matches, or null when there is none or no offers at
		/// all.
		/// </summary>
		protected UserPromotionOffer GetOffer(long offerId)
		{
			return !HasPromotions
				? null
				: PromotionData.PromotionOffers
					.FirstOrDefault(offer => offer.OfferId == offerId);
		}
	}
}
