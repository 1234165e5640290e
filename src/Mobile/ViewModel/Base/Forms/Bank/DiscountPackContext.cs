/*
 * Fills a discount promotion pack card from the user's promotion offer and its matching bank
 * product. Set stores the offer reference and flags the card as a discount, and Refresh then reads
 * the offer and fills the card's properties. Refresh marks new offers read, fills banner, text,
 * prizes, sapphire totals and the sale badge, then works out the current and old prices before
 * handing off to the base refresh. Old prices come from another store product with the
 * pre-discount amount when one exists, or are rebuilt from the store price string and the discount
 * percentage. The secondary trophy list is trimmed to fit the layout, and OnShowMore opens the
 * full promotion pack form for the same offer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.PromotionOffers.Commands;
using Assets.Core.Model.Gameplay.PromotionOffers.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.PromotionPacks;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.Mobile.ViewModel.Base.Forms.Bank
{
	public class DiscountPackContext : PackContextBase, ISettableContext<DiscountPackContext.DiscountParams>
	{
		/// <summary>
		/// Secondary trophy limit used when two or more primary trophies are shown.
		/// </summary>
		private const int MaxCountWithTwoPrimary = 3;
		/// <summary>
		/// Secondary trophy limit used when at most one primary trophy is shown.
		/// </summary>
		private const int MaxCountWithOnePrimary = 5;
		/// <summary>
		/// Stays null until Set runs; Refresh does nothing while it is null.
		/// </summary>
		protected UserRef<UserPromotionOffer> PromotionOfferRef;

		public readonly IntProperty TemplateId = new IntProperty();
		public readonly StringProperty Description = new StringProperty();
		public readonly IntProperty DiscountAttempts = new IntProperty();
		public readonly StringProperty TotalBonusPercents = new StringProperty();

		/// <summary>
		/// BaseSet runs first, then the offer reference is kept for Refresh and OnShowMore.
		/// </summary>
		public virtual void Set(DiscountParams data)
		{
			BaseSet(data);
			PromotionOfferRef = data.PromotionOfferRef;
			IsDiscount.Set(true);
		}

		protected override void Subscribe(UserReadGuard user)
		{
			base.Subscribe(user);
			// Adds the promotions change event to the base subscriptions.
			Subscriber.Enable(user.Promotions.OnChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			if (PromotionOfferRef.IsNull)
				return;

			var offer = PromotionOfferRef.Get(user);
			if (offer.StateId == PromotionOfferStateId.New)
				new MarkPromotionAsReadCmd(offer.OfferId).Execute();

			// If no bank product matches the offer's price id, the error is logged and Refresh
			// stops before the base refresh, so the card keeps its earlier values.
			if (!TrySetProductInfo(p => p.EntityId == offer.PriceId))
			{
				Log.ErrorFormat("There is no bank product with id: {0}", offer.PriceId);
				return;
			}

            // Without interface settings the banner, title, description and template keep whatever
            // values they held before.
            if (offer.InterfaceSettings != null)
            {
                BannerName.Set(offer.InterfaceSettings.ImageId.HasValue
                    ? AppModel.Promotions.Content.GetBundleName(offer.InterfaceSettings.ImageId.Value)
                    : string.Empty);

                Title.Set(offer.InterfaceSettings.TitleId.HasValue
                    ? AppModel.Promotions.Content.GetLocalization(offer.InterfaceSettings.TitleId.Value)
                    : Localizer.Instance.Localize("specialOffer-PromotionTitleName"));

                Description.Set(offer.InterfaceSettings.CtaId.HasValue
                    ? AppModel.Promotions.Content.GetLocalization(offer.InterfaceSettings.CtaId.Value)
                    : string.Empty);

                // A missing layout id becomes template 0.
                TemplateId.Set(offer.InterfaceSettings.LayoutId ?? 0);
            }

            var primaryPrize = (UserPrize) null;
            var secondaryPrize = (UserPrize) null;
            if (offer.Prize != null)
            {
                primaryPrize = offer.Prize.SecondaryPrize;
                secondaryPrize = offer.Prize.PrimaryPrize;
            }

            var goldMoneyBonus = 0.0;
            // goldMoneyBonus is passed by ref, so SetItemsInfo can add the prizes' gold bonus
            // before the sapphire totals below use it.
            SetItemsInfo(user, primaryPrize, ref goldMoneyBonus, secondaryPrize);

            TotalBonusPercents.Set(ShowContent.Value
                ? offer.BonusPercents.ToString(CultureInfo.InvariantCulture)
                : string.Empty);

            SipphireAmountBase.Set(CurrentProduct.GoldMoney);
            // A zero bonus shows as an empty string, not "0".
            SipphireAmountBonus.Set(goldMoneyBonus > 0 ? goldMoneyBonus.ToString(CultureInfo.InvariantCulture) : string.Empty);
            SipphireAmount.Set(CurrentProduct.GoldMoney + goldMoneyBonus);
            // The total adds the product's gold, the prize bonus and the offer's own gold price.
            TotalSapphires.SetLocalizedValue("controls-aggressivePack-totalValueInSapphires",
                CurrentProduct.GoldMoney + goldMoneyBonus + offer.GoldMoneyPrice);

            TotalItemsWorth.Set(ShowContent
                ? offer.GoldMoneyPrice.ToString()
                : string.Empty);

            DeadLine = offer.ValidTillClient;

            // An old amount of zero would divide by zero below, so the sale badge is left empty
            // instead.
            if (Math.Abs(CurrentProduct.AmountOld) < double.Epsilon)
            {
                ExtraPercents.Set(string.Empty);
            }
            else
            {
                // The percentage is rounded to a multiple of 5 with Math.Round's default to-even
                // rounding. For example, old 4.99 and new 2.99 give 40.08%, 8.016 fifths, which
                // becomes 40; 12.5% gives 2.5 fifths, which rounds to 2 and shows 10.
                var discountValue = (CurrentProduct.AmountOld - CurrentProduct.Amount) /
                                    CurrentProduct.AmountOld * 100;

                ExtraPercents.SetLocalizedValue("controls-discountSpecialOffer-sale",
                    Math.Round(discountValue / 5) * 5);
            }

            // Remaining discount purchases are the usage limit minus purchases already made.
            DiscountAttempts.Set(offer.UsageCount - offer.BoughtCount);
            // Runs after CurrentProduct is set by TrySetProductInfo and before the base refresh.
            SetPromotionDiscountPrice();
            base.Refresh(user);
		}

        /// <summary>
        /// A non-empty store price means store-formatted strings are used; otherwise both prices
        /// are formatted as USD from the product amounts.
        /// </summary>
        private void SetPromotionDiscountPrice()
        {
            if (!string.IsNullOrEmpty(CurrentProduct.Price))
            {
                Log.InfoFormat("<UNITY> NEW PRODUCT PRICE FROM STORE -> {0} = {1}", CurrentProduct.Price,
                    CurrentProduct.Amount);

                Price.Set(CurrentProduct.Price);
                // The old price is taken from a visible product other than the current one whose
                // amount is within 1 of the current product's old amount.
                var oldProduct = AppModel.Payments.Products.FirstOrDefault(p =>
                    !p.IsHidden && p.ProductId != CurrentProduct.ProductId &&
                    Math.Abs(p.Amount - CurrentProduct.AmountOld) < 1);

                if (oldProduct != null && !string.IsNullOrEmpty(oldProduct.Price))
                {
                    Log.InfoFormat("<UNITY> OLD PRODUCT PRICE FROM STORE -> {0} = {1}", oldProduct.Price,
                        oldProduct.Amount);

                    OldPrice.Set(oldProduct.Price);
                }
                else
                {
                    Log.InfoFormat("<UNITY> NO OLD PRODUCT FOR DISCOUNT: AmountNew = {0}, AmountOld = {1}, ProductId = {2}",
                        CurrentProduct.Amount, CurrentProduct.AmountOld, CurrentProduct.ProductId);

                    // If no such product exists, the old price is rebuilt from the current store
                    // price.
                    OldPrice.Set(TryGetOldPromotionDiscountPrice());
                }
            }
            else
            {
                Log.InfoFormat("<UNITY> DISCOUNT AMOUNT -> {0} = {1}", CurrentProduct.Amount,
                    CurrentProduct.AmountOld);

                Price.Set(FormatHelper.PriceInUsd(CurrentProduct.Amount));
                OldPrice.Set(FormatHelper.PriceInUsd(CurrentProduct.AmountOld));
            }
        }

        /// <summary>
        /// Treats the last three characters of the store price as the currency text and parses the
        /// rest as a number. Falls back to the USD old amount if the price is shorter than 3
        /// characters or the number does not parse. Example: price "9.00 eur", Amount 9 and
        /// AmountOld 10 give 10%, so 9 / 0.9 returns "10.00 eur".
        /// </summary>
        private string TryGetOldPromotionDiscountPrice()
        {
            Log.InfoFormat("TRY FORMED OLD PRODUCT FOR PRODUCT PRICE -> {0} = {1}", CurrentProduct.Price, CurrentProduct.Amount);
            if (string.IsNullOrEmpty(CurrentProduct.Price) || CurrentProduct.Price.Length < 3)
                return FormatHelper.PriceInUsd(CurrentProduct.AmountOld);

            //Find valute string ('eur' for exmample)
            var price = CurrentProduct.Price;
            // Replace below removes every occurrence of these three characters, not only the
            // trailing one.
            var valuteStr = price.Substring(price.Length - 3);

            //Find normal price for product, without valute string
            var normalPrice = price.Replace(valuteStr, string.Empty).Trim();
            double normalDoublePrice;
            if (!double.TryParse(normalPrice, out normalDoublePrice))
                return FormatHelper.PriceInUsd(CurrentProduct.AmountOld);

            //Get percentage discount by formula:
            //	[priceBeforeDiscount - priceAfterDiscount] / priceBeforeDiscount = correspondingPercentAmount
            var discountAmountRoundPerc = Math.Round((CurrentProduct.AmountOld - CurrentProduct.Amount) /
                                                     CurrentProduct.AmountOld * 100);

            //This discount should be calculated for own unity product discount amount '-10%' for example,
            //	to properly round old price for this product.
            var discountValue = Math.Round(discountAmountRoundPerc / 5) * 5;

            //Find old price by formula:
            //	can find price before discount from 'x' formula:
            //		[priceAfterDiscount] / [1 - 0.10] = priceBeforeDiscount
            //		[priceAfterDiscount] / 0.9 = priceBeforeDiscount
            var oldProductPrice = normalDoublePrice / (1 - discountValue / 100);
            // The number is written with the current culture's format, two decimals, and the
            // currency text after it.
            var resultOldPrice = string.Format("{0:F2} {1}", oldProductPrice, valuteStr);
            return resultOldPrice;
        }

		/// <summary>
		/// Trims the caller's secondary list in place: with 0 or 1 primary trophies it keeps the
		/// first 5, and with 2 or more it keeps the first 3. Only the primary trophies go to
		/// SpecialItems.
		/// </summary>
		protected override void SetSpecificItemsLogic(UserReadGuard user, List<Parameters> secondaryTrophies, List<Parameters> primaryTrophies = null)
		{
			if (secondaryTrophies != null)
			{
				var primaryTrophiesCount = primaryTrophies == null ? 0 : primaryTrophies.Count;
				var secondaryTrophiesCount = secondaryTrophies.Count;
				var maxTrophiesCount = primaryTrophiesCount <= 1 ? MaxCountWithOnePrimary : MaxCountWithTwoPrimary;
				if (secondaryTrophiesCount > maxTrophiesCount)
					secondaryTrophies.RemoveRange(maxTrophiesCount, secondaryTrophiesCount - maxTrophiesCount);
			}

			SpecialItems.Set(user, primaryTrophies);
		}

		/// <summary>
		/// Set arguments for this card: the base pack parameters plus the promotion offer to show.
		/// </summary>
		public class DiscountParams : Params
		{
			public UserRef<UserPromotionOffer> PromotionOfferRef;
		}

		/// <summary>
		/// Opens the full promotion pack form for the same offer and color, with a back button.
		/// </summary>
		public override void OnShowMore()
		{
			AppViewModel.Forms.Open(FormType.PromotionPackForm, new PromotionPackFormContext.State
			{
				PromotionOffer = PromotionOfferRef,
				ColorIndex = ColorIndex.Value,
                ShowBackButton = true
            });
		}
	}
}
