/*
 * Runs the buy form for one unit type: Set picks the type and resubscribes, and Refresh puts the
 * slider back to its minimum. CheckAvailableQuantity is the central recalculation. It sets slider
 * limits and free queue slots, the training-time and queue-size flags, and then the instant-buy
 * prices, all from the rounded slider value. OnInstantBuy checks in order the daily black-market
 * purchase limit, a consumption-safety alert and, for gold prices, a bank confirmation. Only then
 * does InstantBuyUnits send a BuyTroopsCmd, which marks the context dirty when the command starts,
 * is cancelled or fails.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Dragon;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.UnitInfo;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Popups;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Mobile.ViewModel.Military.Forms.UnitShop
{
  public class MilitaryUnitBuyingContext : UnitInfoDefaultContext
  {
    /// <summary>
    /// Set true by ChangeSelectedValue when the input equals a positive AvailableCount;
    /// SetSelectionLimits clears it once the input moves away from that count.
    /// </summary>
    public readonly BoolProperty IsMaxForQueueSelected = new BoolProperty();
    public readonly IntProperty AvailableCount = new IntProperty();
    /// <summary>
    /// True when the slider asks for more units than there are free queue slots, so the order can
    /// only be bought instantly.
    /// </summary>
    public readonly BoolProperty InstantBuyOnly = new BoolProperty();
    /// <summary>
    /// InstantBuyPrice holds the bulk price for the selected count; CleanInstantBuyPrice holds the
    /// single-unit price times the count, so both can be shown side by side.
    /// </summary>
    public readonly ResourcesContext InstantBuyPrice = new ResourcesContext();
    public readonly ResourcesContext CleanInstantBuyPrice = new ResourcesContext();
    public readonly BoolProperty DiscountEnabled = new BoolProperty();
    /// <summary>
    /// True when no queue space is used yet, that is, when the free slots equal the whole queue
    /// limit.
    /// </summary>
    public readonly BoolProperty IsMaxAvailable = new BoolProperty();
    private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    public override void Set(SceneObjectType sot)
    {
      base.Set(sot);
      // The new unit type needs a fresh subscription, because Subscribe below depends on
      // CurrentUnitType.
      this.MarkAsDirtyAndResubscribe();
    }

    protected override void Subscribe(UserReadGuard user)
    {
      // Without a unit type nothing is subscribed, so RefreshOnNormalized does not run for an
      // empty form.
      if (this.CurrentUnitType == null)
        return;
      this.Subscriber.EnableOnNormalized(user);
    }

    protected override void RefreshOnNormalized(UserReadGuard user)
    {
      base.RefreshOnNormalized(user);
      this.SetRequiredResources(user);
    }

    protected override void Refresh(UserReadGuard user)
    {
      base.Refresh(user);
      // Resets the slider on each refresh to MinUnitQuantity, which SetSelectionLimits sets to 1.
      this.SliderSelectorValue.Set((int) (ReadProperty<int>) this.MinUnitQuantity);
    }

    public override void CheckAvailableQuantity(UserReadGuard user)
    {
      if (this.CurrentUnitType == null)
        return;
      this.SetSelectionLimits(user);
      // The slider value is rounded before use; for example, 2.6 becomes 3.
      int num = (int) Math.Round((double) this.SliderSelectorValue.Value);
      // Total training time is the per-unit time in seconds times the count; for example, 30 s × 3
      // = 90 s.
      TimeSpan timeSpan = TimeSpan.FromSeconds((double) (this.UnitTrainingTime * (long) num));
      this.TrainingTimeLimitExceeded.Set(!this.IsTimeLimitExceeded(user, timeSpan));
      this.QueueSizeLimitExceeded.Set(this.IsQueueLimitExceeded(user, (long) num));
      // Prices are computed last; SetPriceData reads the slider again on its own.
      this.SetPriceData(user);
    }

    protected virtual void SetSelectionLimits(UserReadGuard user)
    {
      if (this.CurrentUnitType == null)
        return;
      SceneObjectType objectType = StaticData.GetObjectType(this.GetBuildingTypeId());
      // If the building type is missing, the method returns and the previous limits stay in place.
      if (objectType == null)
        return;
      int num1 = (int) Math.Round((double) this.SliderSelectorValue.Value);
      // The slider maximum is the whole queue limit, while AvailableCount holds only the free
      // slots. For example, with a limit of 100 and 40 units queued, Max is 100 and Available is
      // 60; a slider value of 70 then sets InstantBuyOnly.
      long num2 = this.GetQueueSizeLimit(user);
      long availableCount = this.GetAvailableCount(user);
      this.MinUnitQuantity.Set(1);
      this.MaxUnitQuantity.Set((int) num2);
      this.AvailableCount.Set((int) availableCount);
      if (this.InputSelectorValue.Value != this.AvailableCount.Value && ((ReadProperty<bool>) this.IsMaxForQueueSelected).Value)
        this.IsMaxForQueueSelected.Set(false);
      this.IsMaxAvailable.Set(availableCount == num2);
      this.InstantBuyOnly.Set(num1 > availableCount);
    }

    protected virtual void SetPriceData(UserReadGuard user)
    {
      int num = (int) Math.Round((double) this.SliderSelectorValue.Value);
      // Fetches the bulk price for the selected count and the single-unit price, so the two can be
      // compared.
      Resources resources1 = user.Shop.GetInstantTroopsPrice(this.CurrentUnitType, num);
      Resources resources2 = user.Shop.GetInstantPrice(this.CurrentUnitType, 1);
      // With no bulk price, both contexts get empty resources and the discount is turned off.
      if (resources1 == null)
      {
        MilitaryUnitBuyingContext.Log.Error((object) "Price is null");
        this.InstantBuyPrice.Set(new Resources(), string.Empty, (Resources) null, 0);
        this.CleanInstantBuyPrice.Set(new Resources(), string.Empty, (Resources) null, 0);
        this.DiscountEnabled.Set(false);
      }
      else
      {
        // Undiscounted comparison price: the single-unit price scaled by the count, for example 5
        // gold × 4 = 20.
        Resources resources3 = resources2 * (double) num;
        // The user's current resources are subtracted from a clone of each price, and the result
        // is passed as the third argument of Set next to the full price.
        Resources resources4 = (Resources) resources1.Clone().Substract(user.Resources.Raw);
        Resources resources5 = (Resources) resources3.Clone().Substract(user.Resources.Raw);
        ResourcesContext instantBuyPrice = this.InstantBuyPrice;
        Resources resources = resources4;
        instantBuyPrice.Set(resources1, string.Empty, resources, 0);
        ResourcesContext buyPriceContext = this.CleanInstantBuyPrice;
        resources = resources5;
        buyPriceContext.Set(resources3, string.Empty, resources, 0);
        // The discount shows only when one unit costs more than 1 gold and the black-market static
        // discount is positive; the item rows use the same rule for SalePercent.
        this.DiscountEnabled.Set(resources2.GoldMoney > 1.0 && MathHelper.IsGreaterThanZero(user.GlobalEvents.StaticDiscounts.BlackMarket));
      }
    }

    /// <summary>
    /// Free queue slots are the queue limit minus the summed TotalCount of every order in the
    /// unit's group, and a null order list counts as zero. For example, a limit of 50 with orders
    /// of 10 and 15 leaves 25.
    /// </summary>
    protected long GetAvailableCount(UserReadGuard user)
    {
      long queueSizeLimit = this.GetQueueSizeLimit(user);
      IEnumerable<TroopsOrder> orders = user.Troops.Factory.GetAllOrders(this.CurrentUnitType.TroopsInfo.GroupId);

      long num;
      if (orders == null)
      {
        num = 0L;
      }
      else
      {
        // Queue space already used is the sum of TotalCount over every order in the unit's group.
        num = orders.Sum<TroopsOrder>((Func<TroopsOrder, long>) (order => order.TotalCount));
      }
      long num1 = num;
      return queueSizeLimit - num1;
    }

    protected void ShowInstantBuyingConfirmationPopup()
    {
      // A price with gold goes through MiniBankHelper validation, with InstantBuyUnits as the OK
      // callback; any other price buys straight away.
      if (MathHelper.IsGreaterThanZero(this.InstantBuyPrice.Resources.GoldMoney))
        MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params()
        {
          Price = this.InstantBuyPrice.Resources,
          OnOkCallback = new Action(this.InstantBuyUnits)
        });
      else
        this.InstantBuyUnits();
    }

    protected virtual void InstantBuyUnits()
    {
      Resources resources = this.InstantBuyPrice.Resources;
      // The quantity comes from InputSelectorValue, not from the rounded slider value used for
      // pricing.
      int quatity = this.InputSelectorValue.Value;
      // If the missing-resources popup opens, the purchase stops here.
      if (MiniBankHelper.TryOpenMissingResourcesPopup(resources, (DragonResources) null, 0, MissingResourcesMode.VariaResourcesInfo, (Action) null))
        return;
      SceneObject sceneObject = SceneObjectFactory.MakeBuyingTroops(this.CurrentUnitType, quatity);
      // The context is marked dirty both on start and on cancel or error, so the form refreshes
      // whichever way the command ends.
      new BuyTroopsCmd(sceneObject, true).IfCancelledOrError((Action<IGameCmd>) (cmd => this.MarkAsDirty())).IfStarting((Action<IGameCmd>) (cmd => this.MarkAsDirty())).Execute();
    }

    protected override void ChangeSelectedValue()
    {
      base.ChangeSelectedValue();
      using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
        this.CheckAvailableQuantity(user);
      // Evaluated after CheckAvailableQuantity so that it compares against the freshly computed
      // AvailableCount.
      this.IsMaxForQueueSelected.Set(this.InputSelectorValue.Value == this.AvailableCount.Value && this.AvailableCount.Value > 0);
    }

    public void OnSelectMaxForQueue()
    {
      // Acts as a toggle: when not selected it fills in the free-slot count, and when already
      // selected it resets the input to 0.
      this.InputSelectorValue.Set(!this.IsMaxForQueueSelected.Value ? (int) this.AvailableCount.Value : 0);
    }

    public void OnInstantBuy()
    {
      using (UserReadGuard user = AppModel.ReadUser())
      {
        bool flag = TroopsTypeIdExtensions.IsStrategyUnit((TroopsTypeId) this.CurrentUnitType.Id);
        // Remaining daily black-market purchases; strategy units use their own limit and counter.
        // For example, a limit of 10 with 10 bought gives 0, which shows the error box.
        int num = !flag ? StaticData.Current.BlackMarketData.TroopsPurchasesDailyLimit - user.BlackMarket.TroopsPurchasesCount : StaticData.Current.BlackMarketData.StrategyTroopsPurchasesDailyLimit - user.BlackMarket.StrategyTroopsPurchasesCount;
        if (num <= 0)
          AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("popups-unitInfoBlackMarketContext-errorMessage"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
        else if (!user.Troops.IsOperationSafe(this.CurrentUnitType.Id, this.InputSelectorValue.Value))
          AppViewModel.Popups.Open(PopupType.AlertPopup, new AlertPopupContextState()
          {
            Buttons = (DialogResult.Ok | DialogResult.Cancel),
            Message = Localizer.Instance.Localize("popups-ConsumptionPerHourExceedPopup-message"),
            OnDialogResult = (Action<DialogResult>) (res =>
            {
              if (res != DialogResult.Ok)
                return;
              this.ShowInstantBuyingConfirmationPopup();
            })
          });
        else
          this.ShowInstantBuyingConfirmationPopup();
      }
    }
  }
}
