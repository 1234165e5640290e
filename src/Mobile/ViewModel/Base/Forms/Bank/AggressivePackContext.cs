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
	public class AggressivePackContext : RefreshableContext, ISettableContext<AggressivePackContext.Params>
	{
	    public readonly BoolProperty ShowChestIcon = new BoolProperty();
		public readonly StringProperty BannerName = new StringProperty();
	    public readonly BoolProperty BlueLightActive = new BoolProperty();

		public readonly BoolProperty ShowContent = new BoolProperty();
	    public readonly BoolProperty ShowTotalSapphiresValues = new BoolProperty();

        public readonly BoolProperty ShowTotalTroopsValues = new BoolProperty();
	    public readonly BoolProperty ShowAttack = new BoolProperty();
	    public readonly BoolProperty ShowDefense = new BoolProperty();
	    public readonly StringProperty TotalAttack = new StringProperty();
	    public readonly StringProperty TotalDefence = new StringProperty();

        public readonly IntProperty DiscountAttempts = new IntProperty();
		public readonly IntProperty PackIndex = new IntProperty();
        public readonly StringProperty BlueLightPoints = new StringProperty();
		public readonly StringProperty Title = new StringProperty();
		public readonly StringProperty Time = new StringProperty();			  
		public readonly StringProperty ExtraPercents = new StringProperty();
		public readonly StringProperty SalePercentage = new StringProperty();
		public readonly StringProperty OldPrice = new StringProperty();
	    public readonly StringProperty Price = new StringProperty();
        public readonly BoolProperty ShowExtraAmount = new BoolProperty();
        public readonly StringProperty TotalItemsWorth = new StringProperty();

		public readonly StringProperty SipphireAmountBase = new StringProperty();
		public readonly StringProperty SipphireAmountBonus = new StringProperty();
        public readonly StringProperty SipphireAmount = new StringProperty();
        public readonly StringProperty TotalSapphires = new StringProperty();

        public readonly IntProperty ColorIndex = new IntProperty();
		public readonly StringProperty RandomHsvBorderIndex = new StringProperty();
		public readonly StringProperty RandomHsvBackgroundIndex = new StringProperty();
	    public readonly StringProperty Color = new StringProperty();

        public readonly BoolProperty ShowSpecialItem = new BoolProperty();
		public readonly TrophyItemRegularContext SpecialItem = new TrophyItemRegularContext();

		public readonly ContextList<TrophyItemRegularContext> Items = new ContextList<TrophyItemRegularContext>();

		protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        Action _expirationCallback;
		UserRef<QuestState> _state;
		DateTime? _deadLine;
	    IapProduct _currentProduct;
		QuestDepositDiscount _discount;
		bool _switchItemValues;

		public void Set(Params data)
		{
            _state = data.State;
            _switchItemValues = data.SwitchTrophyItemValues;
			_expirationCallback = data.Callback;
			_discount = data.Discount;
		    ShowChestIcon.Set(data.CreatedAsSpecialOffer);
		    ColorIndex.Set(data.ColorIndex);

            // Without this flag, the new params take effect on the next refresh.
            if (data.RefreshContext)
                MarkAsDirty();
		}

		/// <summary>
		/// Besides quest states, it refreshes on destroyer, researcher and worker changes, since
		/// those caps decide whether the special item is shown.
		/// </summary>
		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.EnableOnNormalized(user);
			Subscriber.Enable(user.Quests.StatesChanged);
            Subscriber.Enable(user.InventoryDestroyers.OnChanged);
            Subscriber.Enable(user.Researchers.OnChanged);
            Subscriber.Enable(user.Workers.OnChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			// Without a quest state, nothing is updated.
			if (_state.IsNull) return;
		    
            var state = _state.Get(user);
			var quest = user.Quests[state.QuestId];        
	        var bonuses = user.Quests.GetBonuses(quest, state);
            // First-deposit quests count down to their own deadline.
            _deadLine = quest.CategoryId != QuestCategoryId.FirstDeposit ? state.TimeDeadline : state.FirstDepositDeadline;

            // A discount passed in through Params takes precedence over the one chosen for the OS.
            var discount = _discount ?? AppModel.Payments.GetDiscountPackByOs(quest.DepositDiscounts);
			if (discount == null) return;

			// Product ids match without regard to case. A null product list also ends here,
			// leaving earlier values in place.
			_currentProduct = AppModel.Payments.Products?.FirstOrDefault(p => String.Compare(p.ProductId, discount.ProductId, StringComparison.OrdinalIgnoreCase) == 0);
			if (_currentProduct == null)
			{
				Log.ErrorFormat("There is no bank product with id: {0}", discount.ProductId);
				return;
			}

		    // The store's localized price string wins. SetOldPrice sets Price again, from
		    // discount.AmountNew when the store has no string.
		    Price.Set(string.IsNullOrEmpty(_currentProduct.Price) ? FormatHelper.PriceInUsd(_currentProduct.Amount) : _currentProduct.Price);
		    
            Title.Set(quest.Name);
            
            if (quest.FirstDepositPackTypeId != null)
                BannerName.Set(GetBannerName(quest.FirstDepositPackTypeId.Value));
            
		    var diamonds = 0d;
		    if (bonuses != null)
		    {
		        // Bonus crystals are left out of the items because the gem bonus is shown through
		        // the amounts below.
		        var trophies = TrophiesHelper.GetTrophyItemContexts(user, bonuses, new TrophiesHelper.MakerParams {ExcludeBonusCrystals = true}).Reverse().ToList();
                // Runs before sorting and before Items are set, so a dropped special trophy never
                // reaches Items.
                SetSpecialItem(user, trophies);
		        if (bonuses.Resources != null && bonuses.Resources.GoldMoney > 0)
		            diamonds = bonuses.Resources.GoldMoney;
                
                // Sorts only when the bonuses carry weights; otherwise the reversed order is kept.
                if (bonuses.Weights != null)
                    trophies.Sort(new AggressivePackHelper.TrophyWeightsComparer());
                
			    // Switched values use a different item context and also hide the separate special
			    // item.
			    if (_switchItemValues)
				    Items.GetSetter(trophies).Set<TrophyAggressivePackContext>(user);
                else
                    Items.Set(user, trophies);

                SetTroopsValues(user, bonuses);
		    }

		    ShowContent.Set(Items.Count > 0);
            if (ShowContent.Value)
                PackIndex.Set((bonuses != null && bonuses.ConstructionWorkers <= 0) ? 0 : 1);

            ShowTotalSapphiresValues.Set(AppModel.Settings.Features.AggressivePacks.ShowInTotal);
		    SipphireAmountBase.Set(discount.GoldMoney);
		    SipphireAmountBonus.Set(diamonds);
		    SipphireAmount.Set(discount.GoldMoney + diamonds);

		    // Discount percent from server amounts, e.g. old 9.99, new 4.99 gives 50.05, rounded
		    // to 50; midpoints round to even.
		    var percentage = Math.Round(((discount.AmountOld - discount.AmountNew)/discount.AmountOld)*100);
            // Snaps to the nearest multiple of 5, e.g. 27 becomes 25 and 28 becomes 30.
            var roundedPercentage = Math.Round(percentage / 5) * 5;
            SalePercentage.Set(roundedPercentage + "%");
            // Without content the text shows the sale percent; with content it shows the quest's
            // bonus percents.
            ExtraPercents.Set(!ShowContent.Value ? Localizer.Instance.Localize("controls-discountSpecialOffer-sale") + " " + roundedPercentage + "%" : Localizer.Instance.Localize("forms-bankForm-aggressivePackExtraPercents", quest.BonusPercents));

            if (ShowContent.Value)
                TotalItemsWorth.Set(quest.TotalItemsWorth);
            ShowExtraAmount.Set(!string.IsNullOrEmpty(TotalItemsWorth.Value));

		    SetOldPrice(discount);
		    
		    TotalSapphires.SetLocalizedValue("controls-aggressivePack-totalValueInSapphires", quest.TotalPackageWorth);

		    var hsvBorderIndex = String.Empty;
		    var hsvBackgroundIndex = String.Empty;
            if (StaticData.Current.QuestData.AggressivePacksColors != null)
            {
                // An out-of-range colour index falls back to the first entry.
                var index = state.ColorIndex >= StaticData.Current.QuestData.AggressivePacksColors.Count ? 0 : state.ColorIndex;
                var color = StaticData.Current.QuestData.AggressivePacksColors[index];
                if(!string.IsNullOrEmpty(color.Rgb))
                    Color.Set(color.Rgb);
                if (color.Hsv != null)
                {
                    // The first HSV entry is the border as "H S V"; the background reuses it when
                    // there is no second entry.
                    hsvBorderIndex = color.Hsv[0].H + " " + color.Hsv[0].S + " " + color.Hsv[0].V;

                    if (color.Hsv.Count > 1)
                        hsvBackgroundIndex = color.Hsv[1].H + " " + color.Hsv[1].S + " " + color.Hsv[1].V;
                    else
                        hsvBackgroundIndex = hsvBorderIndex;
                }        
        	}

            // Empty strings are written when no colour data applies, clearing earlier values.
            RandomHsvBorderIndex.Set(hsvBorderIndex);
            RandomHsvBackgroundIndex.Set(hsvBackgroundIndex);

            var bluelight = user.Bluelight.GetActive();
		    BlueLightActive.Set(bluelight != null);
		    if (bluelight != null) 
                BlueLightPoints.Set(Localizer.Instance.Localize("controls-bluelight-coins", user.Bluelight.GetPointByPrice(_currentProduct.Amount)));

            var giftDiscount = user.GlobalEvents.GiftDiscount;
            // With no gift discount, DiscountAttempts keeps its earlier value.
            if (giftDiscount == null)
                return;

            var individualDiscountsLeft = 0;
            // A missing prototype id leaves the count at 0.
            if(user.Quests.DiscountData != null && user.Quests.DiscountData.DiscountsLeftByPrototypeId != null)
                user.Quests.DiscountData.DiscountsLeftByPrototypeId.TryGetValue(giftDiscount.PrototypeId, out individualDiscountsLeft);
            DiscountAttempts.Set(individualDiscountsLeft);
        }

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			// No countdown until Refresh has found a deadline.
			if (!_deadLine.HasValue) return;
            var timeSpan = _deadLine.Value - AppModel.ServerTime.UtcNow;
		    if (timeSpan.Seconds >= 0)
		    {
                Time.Set(FormatHelper.GetDateTimeString(
                    timeSpan, 
                    DateFormatModes.ThreeValues));
                
            }
		    else
		    {
		        // Periodic updates are switched off before the expiry callback runs.
		        Subscriber.DisableOnNormalized();
                
                if (_expirationCallback != null)
                    _expirationCallback();
		    }
		}

		void SetOldPrice(QuestDepositDiscount discount)
		{
            if (!string.IsNullOrEmpty(_currentProduct.Price))
		    {
                Log.InfoFormat("<UNITY> NEW PRODUCT PRICE FROM STORE -> {0} = {1}", _currentProduct.Price, _currentProduct.Amount);
                Price.Set(_currentProduct.Price);
                var oldProduct = AppModel.Payments.Products.FirstOrDefault(p =>
                    !p.IsHidden && p.ProductId != _currentProduct.ProductId && Math.Abs(p.Amount - discount.AmountOld) < 1.0d);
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

	    void SetTroopsValues(UserReadGuard user, UserPrize bonuses)
	    {
	        if(bonuses == null) return;

            double attack = 0;
            double defense = 0;

            // Troop totals appear only when the feature setting is on and the pack has troops.
            bool value = bonuses.Troops != null && AppModel.Settings.Features.AggressivePacks.ShowInTotal;
	        ShowTotalTroopsValues.Set(value);
	        if (value)
	        {
	            CalculateTroopsPower(user, bonuses.Troops.CountByType, out attack, out defense);

	            TotalAttack.Set(attack);
	            TotalDefence.Set(defense);
	        }

            // With totals off, both stay 0, so both rows are hidden.
            ShowAttack.Set(attack > double.Epsilon);
            ShowDefense.Set(defense > double.Epsilon);
	    }

	    static void CalculateTroopsPower(UserReadGuard user, Dictionary<int, long> troops, out double attack, out double defense)
        {
            attack = 0;
            defense = 0;
            foreach (var o in troops.Keys)
            {
                var type = StaticData.GetObjectType(o);
                float p;
                // Power per unit times count, e.g. 100 units at 2.5 adds 250. Kinds other than
                // these three add nothing.
                if (type.TroopsInfo.KindId == TroopsKindId.Offensive)
                {
                    p = user.Troops.GetAttackPower(type);
                    attack += p * troops[o];
                }
                // Recon troops count toward defense.
                if (type.TroopsInfo.KindId == TroopsKindId.Defensive ||
                    type.TroopsInfo.KindId == TroopsKindId.Recon)
                {
                    p = user.Troops.GetAverageDefenderPower(type);
                    defense += p * troops[o];
                }
            }
	        // Rounded once after summing, so per-type fractions are not lost.
	        attack = Math.Round(attack);
	        defense = Math.Round(defense);
        }

        string TryFormedOldPrice(QuestDepositDiscount discount)
        {            
            Log.InfoFormat("TRY FORMED OLD PRODUCT FOR PRODUCT PRICE -> {0} = {1}", _currentProduct.Price, _currentProduct.Amount);
		    
            // Prices with no room for a three-letter code fall back to the server amount in USD.
            if (string.IsNullOrEmpty(_currentProduct.Price) ||
                _currentProduct.Price.Length < 3)
                return FormatHelper.PriceInUsd(discount.AmountOld);
		    
            // The last three characters are taken as the currency code, e.g. "4.99 USD" splits
            // into "USD" and "4.99".
            var currencyCode = _currentProduct.Price.Substring(_currentProduct.Price.Length - 3);
            var priceString = _currentProduct.Price.Replace(currencyCode, string.Empty).Trim();
            double currentPrice;
            if (!double.TryParse(priceString, out currentPrice))
                return FormatHelper.PriceInUsd(discount.AmountOld);

            var discountFromServer = Math.Round(((discount.AmountOld - discount.AmountNew) / discount.AmountOld) * 100);
            var discountFormed = Math.Round(discountFromServer / 5) * 5;

		    // Rebuilds the old price from the store price and the snapped discount, e.g. "4.99
		    // USD" at 50% gives "9.98 USD".
		    var oldPrice = currentPrice / (1 - discountFormed/100);

            var resultString = string.Format("{0:F2} {1}", oldPrice, currencyCode);
            return resultString;
        }

        /// <summary>
        /// Maps the pack type to a banner resource. Two special types share one banner, and unknown
        /// types log and yield an empty name.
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
        /// Picks the first special trophy. If the user has reached the related cap or holds the
        /// listed black-market items, it is dropped from the list before the items are set.
        /// Otherwise it stays in the list and is also shown on its own.
        /// </summary>
        void SetSpecialItem(UserReadGuard user, List<Parameters> trophies)
		{
            var trophy = trophies.FirstOrDefault(t => AggressivePacksSpecialItems.Contains(t.Trophy));
		    var trophyFound = trophy != null;
		    var maxDestroyersReached = false;
		    if (trophyFound)
		    {
		        switch (trophy.Trophy)
		        {
                    case Types.TemporalBreaker:
                        if (user.InventoryDestroyers.MaxAdditionalDestroyersCountReached() || user.BlackMarket.HasItems(7002)
                            || user.BlackMarket.HasItems(7004))
                            maxDestroyersReached = true;
                        break;
                    case Types.TemporalResearcher:
                        if (user.Researchers.MaxAdditionalResearchersCountReached() || user.BlackMarket.HasItems(7001)
                            || user.BlackMarket.HasItems(7003))
                            maxDestroyersReached = true;
                        break;
                    case Types.TemporalWorker:
                        if (user.Workers.MaxAdditionalWorkersCountReached() || user.BlackMarket.HasItems(7000)
                            || user.BlackMarket.HasItems(7005))
                            maxDestroyersReached = true;
                        break;
                }
		    }

            if (trophyFound)
            {
                if (maxDestroyersReached)
                    trophies.Remove(trophy);
            }
		    // The special item is shown only when found, not capped, and values are not switched.
		    ShowSpecialItem.Set(trophyFound && !maxDestroyersReached && !_switchItemValues);
            if(ShowSpecialItem.Value) 
                SpecialItem.Set(user, trophy);
		}

	    public void OnGetPack()
	    {
            // Does nothing until Refresh has resolved a store product.
            if (_currentProduct == null) return;
            
            // When purchases are blocked, a popup offers Continue or Support instead of starting
            // the purchase.
            if (!AppModel.Payments.CanMakePurchases())
            {
                AppViewModel.ErrorAlerts.OpenSync(
                    PopupType.ErrorPopup,
                    new ErrorPopupContextState
                        {
                            Message = Localizer.Instance.Localize("forms-bank-purchasesNotAllowed"),
                            Caption = null,
                            ErrorData = null,
                            ErrorMessageType = ErrorType.Logic,
                            Buttons = ErrorDialogResult.Continue | ErrorDialogResult.Support,
                            OnDialogResult = result =>
                            {
                                if (result == ErrorDialogResult.Support)
                                    AppViewModel.KayakoSupport.OpenSupportForm();
                            },
                            TimeoutMs = 0
                        });
                return;
            }

            AppModel.Payments.PurchaseItem(_currentProduct);
	    }

	    public void OnShowMore()
	    {
	        // Opens the detailed form with the same quest state, the explicit discount and the
	        // chest flag.
	        AppViewModel.Forms.Open(FormType.AggressivePackItemsForm,
                new AggressivePackFormContext.State 
                {
                    ShowBackButton = true,
                    QuestStateRef = _state,
                    Discount = _discount,
                    CreatedAsSpecialOffer = ShowChestIcon.Value
                });
	    }

		public class Params
		{
			public UserRef<QuestState> State;
			/// <summary>
			/// Default colour index is 1 unless the caller sets one.
			/// </summary>
			public int ColorIndex = 1;
			public bool SwitchTrophyItemValues;					   
			public Action Callback;
			public QuestDepositDiscount Discount;
		    public bool RefreshContext;
		    public bool CreatedAsSpecialOffer;
		}
	}
}
