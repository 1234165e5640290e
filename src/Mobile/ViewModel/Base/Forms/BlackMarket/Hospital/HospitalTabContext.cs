/*
 * Runs the hospital tab of the black market. It turns the user's paid losses, and in hospital mode
 * also the free losses, into list item parameters, keeps a resurrection countdown, and prices
 * whatever the player selects. Refresh reads the discount and the free resurrection percents, then
 * LoadLosses builds the list (free items first, then paid) and SetRessurectionTime updates the
 * timer. Each item reports its selection back through SetLossesForResurrection, which fills
 * RegularLosses or FreeLosses and recomputes the sapphire totals. OnRessurectLosses turns those
 * selections into commands: the paid part goes through purchase validation first, and the free
 * part follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Assets.Core.Model.AppModel;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Shop;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.Hospital
{
    public class HospitalTabContext : ConstantTabContext<Categories>, BlackMarketBaseContext.IBMTabContext
	{
	    /// <summary>
	    /// Each time a loss sets a new oldest date, this takes that loss's expiration date. Free
	    /// losses are scanned after paid ones, so a free loss can overwrite the value.
	    /// SetRessurectionTime counts down to it.
	    /// </summary>
	    private DateTime _mostFarExripationDateTime;
        private DateTime _mostOldLossDateMoney;
        private DateTime _mostOldLossDateResources;

        /// <summary>
        /// These are keyed by troop id and hold the quantities chosen in the list items. A later
        /// callback for the same id replaces the earlier entry. Refresh clears both dictionaries.
        /// </summary>
        readonly protected Dictionary<int, HospitalTroopParams> RegularLosses = new Dictionary<int, HospitalTroopParams>();
        readonly protected Dictionary<int, HospitalTroopParams> FreeLosses = new Dictionary<int, HospitalTroopParams>();
        protected List<HospitalListItemContext.Params> LossesFreeParams = new List<HospitalListItemContext.Params>();
        protected List<HospitalListItemContext.Params> LossesPaidParams = new List<HospitalListItemContext.Params>();
        /// <summary>
        /// Only GoldMoney is filled in, by SetLossesForResurrection. The object is handed as the
        /// price to MiniBankHelper when paid resurrection is validated.
        /// </summary>
        readonly protected Resources ResurrectionCost = new Resources();
	    private bool _isHospital;


	    public readonly ContextList<HospitalListItemContext> HospitalItems = new ContextList<HospitalListItemContext>();
        readonly public BoolProperty HospitalEmpty = new BoolProperty();
		readonly public BoolProperty ShowTimer = new BoolProperty();
		readonly public BoolProperty ShowResurrectionPrice = new BoolProperty();
        readonly public BoolProperty HasFreeLosses = new BoolProperty();
		readonly public StringProperty InfoText = new StringProperty();
		readonly public StringProperty TimerInfo = new StringProperty();
		readonly public StringProperty Time = new StringProperty();
		readonly public DoubleProperty SapphireAmount = new DoubleProperty();
        readonly public BoolProperty IsEnoughGoldMoney = new BoolProperty();
        readonly public DoubleProperty SapphireAmountTotal = new DoubleProperty();
        readonly public StringProperty NoLossesText = new StringProperty();
        readonly public StringProperty Discount = new StringProperty();

        /// <summary>
        /// LoadLosses and Refresh read this flag, so it has to be set before a refresh. When it is
        /// false, free losses are left out and a discount-only empty text is shown.
        /// </summary>
        public void Set(bool isHospital) { _isHospital = isHospital; }
	    /// <summary>
	    /// The description key is raised only when the base class accepts the category, and only if
	    /// someone is listening.
	    /// </summary>
	    public override bool TrySetData(Categories cat)
	    {
	        var flag = base.TrySetData(cat);
	        if (flag && OnCategoryChange != null)
	        {
	            OnCategoryChange("forms-blackMarket-tabDescription-healer");
	        }
	        return flag;
	    }


	    public override Categories Data
	    {
	        get { return Categories.Hospital; }
	    }

        public virtual DateTime ExpirationTime
        {
            get { return _mostFarExripationDateTime; }
            set { _mostFarExripationDateTime = value; }
	    }

	    /// <summary>
	    /// Each date starts at the current server time, so the countdown reads zero until losses
	    /// are loaded.
	    /// </summary>
	    protected override void Initialize(UserReadGuard user)
	    {
	        ExpirationTime = ServerTime.UtcNow;
	        _mostOldLossDateMoney = ServerTime.UtcNow;
	        _mostOldLossDateResources = ServerTime.UtcNow;
	    }

	    protected override void Subscribe(UserReadGuard user)
	    {
	        // A change to the user's losses triggers a refresh, and normalization of the user
	        // triggers RefreshOnNormalized.
	        Subscriber.Enable(user.Troops.OnLossesChanged);
	        Subscriber.EnableOnNormalized(user);
        }
        private double _freeAttackResurrectionPercent;
	    private double _freeDefResurrectionPercent;
        private double _regularResurrectionDiscount;


	    /// <summary>
	    /// On normalization only the timer is recomputed. SetRessurectionTime reloads the losses by
	    /// itself once the countdown has run out.
	    /// </summary>
	    protected override void RefreshOnNormalized(UserReadGuard user)
	    {
	        SetRessurectionTime(user);
	    }

	    public event Action<string> OnCategoryChange;
	    protected override void Refresh(UserReadGuard user)
	    {
	        RegularLosses.Clear();
	        FreeLosses.Clear();

	        var discount = user.GlobalEvents.StaticDiscounts.Get(StaticDiscountTypeId.Resurrection);
	        // If no global event discount exists, the static default resurrection discount is used
	        // instead.
	        _regularResurrectionDiscount = discount == null ? StaticData.Current.ResurrectionData.StaticDiscount : discount.Value;
	        _freeAttackResurrectionPercent = user.Troops.GetFreeRessurectionPercent(true);
	        _freeDefResurrectionPercent = user.Troops.GetFreeRessurectionPercent(false);
	        // Outside hospital mode the text shows only the discount. In hospital mode it shows
	        // the free attack and defence percents together with the losses percent.
	        NoLossesText.Set(!_isHospital ? Localizer.Instance.Localize("forms-blackMarket-hospitalEmpty", _regularResurrectionDiscount) : GetNoLosesText(_freeAttackResurrectionPercent, _freeDefResurrectionPercent, StaticData.Current.ResurrectionData.LossesResurrectionPercents));
	        Discount.Set(_regularResurrectionDiscount);

            LoadLosses(user);
	        SetRessurectionTime(user);
	    }

        private void SetRessurectionTime(UserReadGuard user)
        {
            // The span is taken before any reload, so the displayed time still uses the expiration
            // that was in effect before LoadLosses ran.
            var tsp = ExpirationTime - user.Normalization.Time;

            if (tsp.TotalSeconds <= 0)
            {
                LoadLosses(user);
            }

            InfoText.SetLocalizedValue("forms-blackMarket-hospitalInfo");
            TimerInfo.SetLocalizedValue("form-blackMarket-hospitalResurrectionAvailable");
            Time.Set(FormatHelper.GetDateTimeString(tsp, DateFormatModes.Short));
        }
        private string GetNoLosesText(double attackPercent, double defPercent, int losesResurectionPercent)
	    {
	        // The double.Epsilon tolerance makes this almost an exact match. For example, 30 and
	        // 30 gives the single-percent text, while 30 and 25 gives the text with separate
	        // attack and defence values.
	        bool isSimmetric = Math.Abs(attackPercent - defPercent) <= double.Epsilon;

            if (isSimmetric)
	        {
	            return Localizer.Instance.Localize("forms-hospitalForm-noLosses", attackPercent, losesResurectionPercent);
	        }

	        return Localizer.Instance.Localize("forms-hospitalForm-noLoses-forDifferentAttackAndDef", attackPercent, defPercent, losesResurectionPercent);
	    }


	    protected virtual void LoadLosses(UserReadGuard user)
		{
			Troops moneyLosses = new Troops();
			Troops resourcesLosses = new Troops();

		    // Resetting both dates to now lets any past loss become the first candidate for the
		    // oldest date.
		    _mostOldLossDateMoney = ServerTime.UtcNow;
		    _mostOldLossDateResources = ServerTime.UtcNow;

		    var freeLossesList = user.Troops.FreeLosses;
            if (user.Troops.Losses != null)
            {
			    foreach (var loss in user.Troops.Losses)
			    {
                    // Only a loss older than every one seen so far updates the dates. With losses
                    // 3h, 5h and 1h old, the first two update and the expiration ends up taken
                    // from the 5h entry.
                    if (loss.LossesDate < _mostOldLossDateMoney) { CalculateLossesTime(loss, false); }
			        moneyLosses.AddTroops(loss.Losses);
                }
            }

            //если мы в больнице, то добавляем бесплатные потери
		    if (freeLossesList != null && _isHospital)
		    {
		        foreach (var loss in freeLossesList)
		        {
		            if (loss.LossesDate < _mostOldLossDateResources) { CalculateLossesTime(loss, true); }
                    resourcesLosses.AddTroops(loss.Losses);
                }
		    }

		    // Only in hospital mode is the first item of each group flagged. The lambda captures
		    // this flag and clears it after the first item, and ToList forces the items to be
		    // built in order.
		    var first = _isHospital;

            LossesFreeParams.Clear();
            // Free items carry their pure troop power and the free percents and get no discount.
            // Paid items below get only the regular discount.
            if (resourcesLosses.CountByType.Count != 0)
		    {
		        LossesFreeParams = resourcesLosses
                    .CountByType
                    .Select(h =>
                    {
                        var param =  new HospitalListItemContext.Params
                        {
                            PurePower =  user.Troops.GetPureTroopsPower(new Troops(h.Key,h.Value)),
                            Kvp = h,
                            IsFirstElement = first,
                            IsFree = true,
                            Discount = 0,
                            AttackResurrectionPercent = _freeAttackResurrectionPercent,
                            DefResurrectionPercent = _freeDefResurrectionPercent,
                            SelectedQuantityChanged = SetLossesForResurrection
                        };
                        first = false;
                        return param;
                    })
                    .ToList();
            }


		    first = _isHospital;
            LossesPaidParams.Clear();

            LossesPaidParams = moneyLosses
                .CountByType
                .Select(h =>
                {
                    var param = new HospitalListItemContext.Params {Kvp = h, IsFirstElement = first, IsFree = false, Discount = _regularResurrectionDiscount, SelectedQuantityChanged = SetLossesForResurrection};
                    first = false;
                    return param;
                })
                .ToList();

		    // Free items are placed ahead of paid ones. The same callback is attached to both, so
		    // any quantity change reprices the selection.
		    HospitalItems.Set(user, LossesFreeParams.Concat(LossesPaidParams));
            HasFreeLosses.Set(_isHospital && LossesFreeParams.Count != 0);
		    HospitalEmpty.Set(HospitalItems.Count == 0);
		    // The timer is shown whenever the list has at least one item.
		    ShowTimer.Set(!HospitalEmpty.Value);
		}

	    /// <summary>
	    /// Callers invoke this only for a loss older than the current oldest date of its kind. The
	    /// expiration field is shared by paid and free losses.
	    /// </summary>
	    protected virtual void CalculateLossesTime(TroopsLosses loss, bool isFree)
	    {
            if (isFree) { _mostOldLossDateResources = loss.LossesDate; }
	        else
	        {
                _mostOldLossDateMoney = loss.LossesDate;
	        }
            _mostFarExripationDateTime = loss.ExpirationDate;
        }


	    /// <summary>
	    /// The stored selection is updated, and then the price is rebuilt from every entry in
	    /// RegularLosses. Free selections add nothing to the cost. standardPrice turns a percent
	    /// into a fraction and becomes 0 when the discount is not positive.
	    /// </summary>
	    protected virtual void SetLossesForResurrection(int id, HospitalTroopParams param)
		{
            if (param.Free) { FreeLosses[id] = param; }
            else
            {
                RegularLosses[id] = param;
            }
            double resurrectionPayedMoney = 0;
            double standardPrice = !(_regularResurrectionDiscount > 0) ? 0 : _regularResurrectionDiscount / 100.0;
		    double totalSapphires = 0;
		    // Example with discount 25, InitialPrice 10 and Count 3. With ceiling on, each unit
		    // costs ceil(7.5)=8, so 24 is paid and the undiscounted total is round(24/0.75)=32.
		    // With ceiling off, the total is 30 and the paid amount is round(22.5)=23, rounding
		    // away from zero.
		    if (AppModel.Settings.Features.BlackMarket.CeilingPriceRoundingEnabled)
		    {
		        foreach (var losses in RegularLosses)
		        {
		            resurrectionPayedMoney += losses.Value.Count * Math.Ceiling(losses.Value.InitialPrice * (1d - standardPrice));
                }
                totalSapphires = Math.Round(resurrectionPayedMoney / (1 - standardPrice), MidpointRounding.AwayFromZero);
            }
		    else
		    {
		        foreach (var losses in RegularLosses)
		        {
		            resurrectionPayedMoney += losses.Value.Count * losses.Value.InitialPrice;
		        }
                totalSapphires = resurrectionPayedMoney;
                resurrectionPayedMoney = Math.Round(resurrectionPayedMoney * (1 - standardPrice), MidpointRounding.AwayFromZero);
            }
		    ResurrectionCost.GoldMoney = resurrectionPayedMoney;

            // The price is shown only when some paid troops are selected at a positive price.
            ShowResurrectionPrice.Set(totalSapphires > double.Epsilon);
			SapphireAmountTotal.Set(totalSapphires);
			SapphireAmount.Set(ResurrectionCost.GoldMoney);
            // The gold check reads the user again at this point, so it compares against the
            // current balance.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                IsEnoughGoldMoney.Set(resurrectionPayedMoney <= user.Resources.Raw.GoldMoney);
            }

		}


        /// <summary>
        /// Ресссурект юнитов
        /// </summary>
		public void OnRessurectLosses()
        {
            Troops regularResurrection = new Troops();
            Troops freeResurrection = new Troops();
            // The selections are split by their Free flag into two troop sets, one per command
            // type.
            foreach (var kvp in RegularLosses.Concat(FreeLosses))
            {
                if (kvp.Value.Free) { freeResurrection.AddTroops(kvp.Key, kvp.Value.Count); }
                else
                {
                    regularResurrection.AddTroops(kvp.Key, kvp.Value.Count);
                }

            }

            // With nothing selected, an alert is shown and no command is sent.
            if (freeResurrection.CountByType.Count == 0 && regularResurrection.CountByType.Count == 0)
            {
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-hospital-noSelectedTroopsAlert"), DialogResult.Ok);
                return;
            }

            // The free command is deferred so it can run after the paid one inside the purchase
            // callback. It also runs directly when nothing paid is selected.
            Action resurectUnits = () =>
            {
                if (freeResurrection.CountByType.Count > 0)
                {
                    var cmd = new BuyFreeResurrectionCmd(freeResurrection);
                    cmd.BlockUi().Execute();
                }

            };

            if (regularResurrection.CountByType.Count > 0)
            {
                // The paid resurrection and the deferred free one run only from the OK callback.
                // If validation never calls it, neither command is executed.
                MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
                {
                    Price = ResurrectionCost
                    ,
                    OnOkCallback = () =>
                    {
                        var cmd = new BuyResurrectionCmd(regularResurrection);
                        cmd.BlockUi().Execute();
                        resurectUnits();
                    }
                });
            }
            else
            {
                resurectUnits();
            }
        }
    }
}
