/*
 * Builds the display state for one discounted pack tied to a quest state. Set stores the
 * quest-state reference and the optional discount, and the Params overload converts its fields
 * into AggressiveParams first. Refresh reads the quest, picks the discount and finds the matching
 * store product. It then fills the prices, sapphire amounts, sale percentage, banner and colours,
 * calls the base refresh, and finally reads the remaining gift-discount attempts. A missing
 * reference, quest state, discount or product stops Refresh early and leaves the earlier values
 * shown. OnShowMore opens the detailed items form with the same state and discount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Payments;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.AggressivePackItems;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;

namespace Assets.Mobile.ViewModel.Base.Forms.Bank
{
	/// <summary>
	/// One first-deposit or gift-discount pack, driven by a quest state: the pack's rewards, prices
	/// and countdown come from PackContextBase; this class adds the sale figures, the banner and
	/// the pack colours.
	/// </summary>
	public class AggressivePackContext : PackContextBase, ISettableContext<AggressivePackContext.AggressiveParams>, ISettableContext<AggressivePackContext.Params>
	{
	    /// <summary>
	    /// Set only by the Params overload, from CreatedAsSpecialOffer, and passed on when the
	    /// items form opens.
	    /// </summary>
	    public readonly BoolProperty ShowChestIcon = new BoolProperty();
        /// <summary>
        /// The number of individual discounts left for the current gift discount's prototype. It is
        /// 0 when the user has no entry, and unchanged when there is no gift discount.
        /// </summary>
        public readonly IntProperty DiscountAttempts = new IntProperty();
		public readonly IntProperty PackIndex = new IntProperty();
		public readonly StringProperty SalePercentage = new StringProperty();
        public readonly BoolProperty ShowExtraAmount = new BoolProperty();

		/// <summary>
		/// Each holds "H S V" text built by SetColors, and is empty when the colour table or the
		/// colour's HSV list is absent.
		/// </summary>
		public readonly StringProperty RandomHsvBorderIndex = new StringProperty();
		public readonly StringProperty RandomHsvBackgroundIndex = new StringProperty();
	    public readonly StringProperty Color = new StringProperty();

		/// <summary>
		/// Discount may be null; Refresh then picks a discount from the quest by OS.
		/// </summary>
		protected UserRef<QuestState> State;
		protected QuestDepositDiscount Discount;

		/// <summary>
		/// BaseSet runs first so the shared parameters are in place before this pack's own state is
		/// stored; the discount flag is always cleared.
		/// </summary>
		public virtual void Set(AggressiveParams data)
		{
			BaseSet(data);
            State = data.State;
			Discount = data.Discount;
			IsDiscount.Set(false);
		}

		/// <summary>
		/// The older form of the parameters: switched trophy values are the detailed view, and the
		/// callback runs when the pack expires.
		/// </summary>
		public void Set(Params data)
		{
		    // Set here, before the call below, because Set(AggressiveParams) never touches it; a
		    // direct call with AggressiveParams keeps the previous value.
		    ShowChestIcon.Set(data.CreatedAsSpecialOffer);
			Set(new AggressiveParams
			{
				State = data.State,
				Discount = data.Discount,
				IsDetailedView = data.SwitchTrophyItemValues,
				ExpirationCallback = data.Callback,
				RefreshContext = data.RefreshContext,
				ColorIndex = data.ColorIndex
			});
		}

		protected override void Subscribe(UserReadGuard user)
		{
			base.Subscribe(user);
			Subscriber.Enable(user.Quests.StatesChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			if (State.IsNull) return;

            var state = State.Get(user);
			if (state == null) return;
			var quest = user.Quests[state.QuestId];
	        var bonuses = user.Quests.GetBonuses(quest, state);
            // First-deposit quests count down to the state's first-deposit deadline; every other
            // category uses the state's time deadline.
            DeadLine = quest.CategoryId != QuestCategoryId.FirstDeposit ? state.TimeDeadline : state.FirstDepositDeadline;

            // A discount passed in through the parameters takes precedence over the one chosen for
            // the OS.
            var discount = Discount ?? AppModel.Payments.GetDiscountPackByOs(quest.DepositDiscounts);
			if (discount == null) return;

			// Product ids match without regard to case. A missing product ends here, leaving
			// earlier values in place.
			if (!TrySetProductInfo(p => String.Compare(p.ProductId, discount.ProductId, StringComparison.OrdinalIgnoreCase) == 0))
			{
				Log.ErrorFormat("There is no bank product with id: {0}", discount.ProductId);
				return;
			}

		    // An empty store price falls back to the product amount formatted in USD. SetOldPrice
		    // sets the price again further down.
		    Price.Set(string.IsNullOrEmpty(CurrentProduct.Price) ? FormatHelper.PriceInUsd(CurrentProduct.Amount) : CurrentProduct.Price);

            Title.Set(quest.Name);
            SetFirstDepositBanner(quest);
            // Missing bonuses count as a pack with workers, so PackIndex becomes 1.
            SetDefaultBanner(bonuses == null || bonuses.ConstructionWorkers > 0);

		    // SetItemsInfo replaces the amount with the bonus crystals of the prize; they are
		    // shown through the amounts below rather than as an item.
		    var diamonds = 0d;
		    SetItemsInfo(user, bonuses, ref diamonds);

		    SipphireAmountBase.Set(discount.GoldMoney);
		    SipphireAmountBonus.Set(diamonds);
		    SipphireAmount.Set(discount.GoldMoney + diamonds);

		    // Example: AmountOld 10 and AmountNew 7 give 30, then 30/5 = 6, rounded to 6, times 5
		    // gives "30%". For 33, 33/5 = 6.6 rounds to 7, giving 35.
		    var percentage = Math.Round(((discount.AmountOld - discount.AmountNew)/discount.AmountOld)*100);
            var roundedPercentage = Math.Round(percentage / 5) * 5;
            SalePercentage.Set(roundedPercentage + "%");
            // With content hidden, the text is the sale label plus the rounded percent. Otherwise
            // it is the bonus-percents text built from the quest.
            ExtraPercents.Set(!ShowContent.Value ? Localizer.Instance.Localize("controls-discountSpecialOffer-sale") + " " + roundedPercentage + "%" : Localizer.Instance.Localize("forms-bankForm-aggressivePackExtraPercents", quest.BonusPercents));

            if (ShowContent.Value)
                TotalItemsWorth.Set(quest.TotalItemsWorth);
            // This follows whatever TotalItemsWorth holds, so with content hidden it reflects any
            // value set earlier.
            ShowExtraAmount.Set(!string.IsNullOrEmpty(TotalItemsWorth.Value));

		    SetOldPrice(discount);

		    TotalSapphires.SetLocalizedValue("controls-aggressivePack-totalValueInSapphires", quest.TotalPackageWorth);

		    SetColors(state);

            // The base refresh runs after the product is known: it reads its price for the blue
            // light points.
            base.Refresh(user);

            // Gift-discount attempts are read only after the base refresh; without a gift
            // discount, DiscountAttempts keeps its last value.
            var giftDiscount = user.GlobalEvents.GiftDiscount;
            if (giftDiscount == null)
                return;

            var individualDiscountsLeft = 0;
            // TryGetValue leaves the count at 0 when the prototype has no entry.
            if(user.Quests.DiscountData != null && user.Quests.DiscountData.DiscountsLeftByPrototypeId != null)
                user.Quests.DiscountData.DiscountsLeftByPrototypeId.TryGetValue(giftDiscount.PrototypeId, out individualDiscountsLeft);
            DiscountAttempts.Set(individualDiscountsLeft);
        }

		protected virtual void SetFirstDepositBanner(Quest quest)
		{
            if (quest.FirstDepositPackTypeId != null)
                BannerName.Set(GetBannerName(quest.FirstDepositPackTypeId.Value));
		}

		/// <summary>
		/// The pack's picture: 1 for a pack with construction workers (or without bonuses), 0
		/// otherwise.
		/// </summary>
		protected virtual void SetDefaultBanner(bool packContainsWorker)
		{
			PackIndex.Set(packContainsWorker ? 1 : 0);
		}

		void SetColors(QuestState state)
		{
		    var hsvBorderIndex = String.Empty;
		    var hsvBackgroundIndex = String.Empty;
            if (StaticData.Current.QuestData.AggressivePacksColors != null)
            {
                // The colour index comes from the quest state, not from the parameters. An index
                // at or past the end of the table falls back to the first colour.
                var index = state.ColorIndex >= StaticData.Current.QuestData.AggressivePacksColors.Count ? 0 : state.ColorIndex;
                var color = StaticData.Current.QuestData.AggressivePacksColors[index];
                // An empty Rgb leaves the previous Color in place.
                if(!string.IsNullOrEmpty(color.Rgb))
                    Color.Set(color.Rgb);
                if (color.Hsv != null)
                {
                    // The first HSV entry is the border. The second entry, if present, is the
                    // background; otherwise the border text is reused. Example: a single entry
                    // {10, 20, 30} gives "10 20 30" for both.
                    hsvBorderIndex = color.Hsv[0].H + " " + color.Hsv[0].S + " " + color.Hsv[0].V;

                    if (color.Hsv.Count > 1)
                        hsvBackgroundIndex = color.Hsv[1].H + " " + color.Hsv[1].S + " " + color.Hsv[1].V;
                    else
                        hsvBackgroundIndex = hsvBorderIndex;
                }
        	}

            RandomHsvBorderIndex.Set(hsvBorderIndex);
            RandomHsvBackgroundIndex.Set(hsvBackgroundIndex);
		}

		/// <summary>
		/// With a store price, the old price comes from another store product or is computed.
		/// Without one, both prices are the discount amounts formatted in USD.
		/// </summary>
		void SetOldPrice(QuestDepositDiscount discount)
		{
            if (!string.IsNullOrEmpty(CurrentProduct.Price))
		    {
                Log.InfoFormat("<UNITY> NEW PRODUCT PRICE FROM STORE -> {0} = {1}", CurrentProduct.Price, CurrentProduct.Amount);
                Price.Set(CurrentProduct.Price);
                // Looks for a visible product, other than the current one, whose amount differs
                // from AmountOld by less than 1.
                var oldProduct = AppModel.Payments.Products.FirstOrDefault(p =>
                    !p.IsHidden && p.ProductId != CurrentProduct.ProductId && Math.Abs(p.Amount - discount.AmountOld) < 1.0d);
                if (oldProduct != null && !string.IsNullOrEmpty(oldProduct.Price))
                {
                    Log.InfoFormat("<UNITY> OLD PRODUCT PRICE FROM STORE -> {0} = {1}", oldProduct.Price, oldProduct.Amount);
                    OldPrice.Set(oldProduct.Price);
                }
                else
                {
                    Log.InfoFormat("<UNITY> NO OLD PRODUCT FOR DISCOUNT: AmountNew = {0}, AmountOld = {1}, ProductId = {2}",
                       discount.AmountNew, discount.AmountOld, discount.ProductId);
                    OldPrice.Set(TryFormedOldPrice(discount));
                }
            }
            else 
            {
                // Еще не был подключен сторовский IAP 
                Log.InfoFormat("<UNITY> DISCOUNT AMOUNT -> {0} = {1}", discount.AmountNew, discount.AmountOld);
                Price.Set(FormatHelper.PriceInUsd(discount.AmountNew));
                OldPrice.Set(FormatHelper.PriceInUsd(discount.AmountOld));
            }
		}

        /// <summary>
        /// Recovers the pre-discount price in the store's currency from the current store price and
        /// the rounded discount percent. If the price cannot be read, it returns AmountOld in USD.
        /// </summary>
        string TryFormedOldPrice(QuestDepositDiscount discount)
        {            
            Log.InfoFormat("TRY FORMED OLD PRODUCT FOR PRODUCT PRICE -> {0} = {1}", CurrentProduct.Price, CurrentProduct.Amount);
		    
            if (string.IsNullOrEmpty(CurrentProduct.Price) ||
                CurrentProduct.Price.Length < 3)
                return FormatHelper.PriceInUsd(discount.AmountOld);
		    
            // Takes the last three characters of the price as the currency code. Example: "4.99
            // USD" gives "USD" and "4.99"; a 50% discount gives 4.99 / 0.5 = 9.98, returned as
            // "9.98 USD".
            var currencyCode = CurrentProduct.Price.Substring(CurrentProduct.Price.Length - 3);
            var priceString = CurrentProduct.Price.Replace(currencyCode, string.Empty).Trim();
            double currentPrice;
            // Parsing uses the current culture's number format; text that does not parse falls
            // back to USD.
            if (!double.TryParse(priceString, out currentPrice))
                return FormatHelper.PriceInUsd(discount.AmountOld);

            // The same percent and rounding to a multiple of 5 as the sale percentage in Refresh,
            // so the rebuilt old price matches the shown percent.
            var discountFromServer = Math.Round(((discount.AmountOld - discount.AmountNew) / discount.AmountOld) * 100);
            var discountFormed = Math.Round(discountFromServer / 5) * 5;

		    var oldPrice = currentPrice / (1 - discountFormed/100);

            var resultString = string.Format("{0:F2} {1}", oldPrice, currencyCode);
            return resultString;
        }

        /// <summary>
        /// Maps a first-deposit pack type to a banner resource name, with both special item types
        /// sharing one banner. Any other value is logged and yields an empty name.
        /// </summary>
        static string GetBannerName(FirstDepositPackTypeId id)
        {
            switch (id)
            {
                case FirstDepositPackTypeId.UnitsAttack:
                    return "AggressivePacksOffUnitsBackground";
                case FirstDepositPackTypeId.UnitsDefense:
                    return "AggressivePacksDefUnitsBackground";
                case FirstDepositPackTypeId.UnitsMixed:
                    return "AggressivePacksMixUnitsBackground";
                case FirstDepositPackTypeId.Research:
                    return "AggressivePacksResearchBackground";
                case FirstDepositPackTypeId.Construction:
                    return "AggressivePacksConstructBackground";
                case FirstDepositPackTypeId.SpecialMixedItems:
                case FirstDepositPackTypeId.SpecialTroopsBoosters:
                    return "AggressivePacksItemsBackground";
                case FirstDepositPackTypeId.ExtraGoldMixedItems:
                    return "AggressivePacksMoreMoneyBackground";
                case FirstDepositPackTypeId.SpecialHero:
                    return "AggressivePacksSpecialHeroBackground";
                case FirstDepositPackTypeId.ExtraGoldMixedUnitsAndItems:
                    return "AggressivePacksGoldUnitsItemsBackground";
            }

            Log.ErrorFormat("Invalid pack type: Id = {0}", id);
            return string.Empty;
        }

        /// <summary>
        /// The first special trophy (a temporary breaker, researcher or worker, whose capped
        /// copies SetItemsInfo has already dropped) is shown on its own and leaves the list.
        /// </summary>
		protected override void SetSpecificItemsLogic(UserReadGuard user, List<Parameters> secondaryTrophies, List<Parameters> primaryTrophies = null)
		{
			// SpecialItems is set even when no special trophy is found, so an empty list replaces
			// earlier items.
			var special = new List<Parameters>();
			var trophy = secondaryTrophies == null ? null : secondaryTrophies.FirstOrDefault(t => AggressivePacksSpecialItems.Contains(t.Trophy));
			if (trophy != null)
			{
				// Removes the trophy from the caller's list itself, so it is not shown a second
				// time among the secondary items.
				secondaryTrophies.Remove(trophy);
				special.Add(trophy);
			}
			SpecialItems.Set(user, special);
		}

	    public override void OnShowMore()
	    {
	        // The items form gets a back button and the same quest-state reference, discount and
	        // special-offer flag, so it shows the same pack.
	        AppViewModel.Forms.Open(FormType.AggressivePackItemsForm,
                new AggressivePackFormContext.State 
                {
                    ShowBackButton = true,
                    QuestStateRef = State,
                    Discount = Discount,
                    CreatedAsSpecialOffer = ShowChestIcon.Value
                });
	    }

		/// <summary>
		/// Extends the base parameters with the quest-state reference and the discount; a null
		/// Discount lets Refresh choose one by OS.
		/// </summary>
		public class AggressiveParams : PackContextBase.Params
		{
			public UserRef<QuestState> State;
			public QuestDepositDiscount Discount;
		}

		/// <summary>
		/// Hides the base Params type. Set(Params) copies these fields into AggressiveParams, and
		/// ColorIndex defaults to 1.
		/// </summary>
		public new class Params
		{
			public UserRef<QuestState> State;
			public int ColorIndex = 1;
			public bool SwitchTrophyItemValues;
			public Action Callback;
			public QuestDepositDiscount Discount;
		    public bool RefreshContext;
		    public bool CreatedAsSpecialOffer;
		}
	}
}
