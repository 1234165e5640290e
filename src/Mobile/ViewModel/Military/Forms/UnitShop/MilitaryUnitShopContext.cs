/*
 * Backs the black-market troop shop screen: a shared MilitaryUnitBuyingContext follows the
 * selected list item, and AvailableAmount shows either the purchases left today or a countdown
 * until buying unlocks. Troop and level changes are always subscribed, but the normalization
 * subscription is added only while no purchases remain. SetTroopsLimit triggers a resubscribe
 * whenever that zero/non-zero state flips. Each tab change clears the selection through
 * OnItemSelect(-1).
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.UnitShop;
using System;
using System.Globalization;
using System.Linq;

namespace Assets.Mobile.ViewModel.Military.Forms.UnitShop
{
  public class MilitaryUnitShopContext : UnitShopExtendedContext
  {
    public readonly MilitaryUnitBuyingContext BuyContext = new MilitaryUnitBuyingContext();
    public readonly BoolProperty ShowSelected = new BoolProperty();
    public readonly StringProperty AvailableAmount = new StringProperty();
    /// <summary>
    /// Records whether the daily amount was 0 at the last Subscribe, which is exactly when the
    /// normalization subscription is active.
    /// </summary>
    private bool _isOnNormalize;

    protected override void Subscribe(UserReadGuard user)
    {
      base.Subscribe(user);
      this.Subscriber.Enable(user.Troops.OnTroopsChanged);
      this.Subscriber.Enable(user.Experience.OnLevelChanged);
      // Normalization events are needed only while buying is locked; otherwise the countdown is
      // not shown.
      this._isOnNormalize = this.GetAmount(user) == 0;
      if (!this._isOnNormalize)
        return;
      this.Subscriber.EnableOnNormalized(user);
    }

    protected override void Refresh(UserReadGuard user)
    {
      base.Refresh(user);
      this.SetTroopsLimit(user);
    }

    public void SetTroopsLimit(UserReadGuard user)
    {
      int amount = this.GetAmount(user);
      string localizationKey;
      string localizationValue;
      // With no purchases left, the label shows the time until buying unlocks instead of a count.
      if (amount == 0)
      {
        localizationKey = "forms-blackMarket-troops-availableAfter";
        localizationValue = FormatHelper.GetDateTimeString(MilitaryUnitShopContext.GetLeftTimeToUnlockBuying(user), DateFormatModes.Full, false, false, false, false);
      }
      else
      {
        localizationKey = "forms-blackMarket-troops-limit";
        localizationValue = amount.ToString((IFormatProvider) CultureInfo.InvariantCulture);
      }
      this.AvailableAmount.SetLocalizedValue(localizationKey, localizationValue);
      // When the zero state no longer matches the subscription state, a resubscribe adds or drops
      // the normalization subscription. For example, when a purchase takes the amount from 1 to 0,
      // _isOnNormalize is still false, so the context resubscribes.
      if ((amount == 0) == this._isOnNormalize)
        return;
      this.MarkAsDirtyAndResubscribe();
    }

    public int GetAmount(UserReadGuard user)
    {
      // The same formula as the non-strategy branch of OnInstantBuy.
      return StaticData.Current.BlackMarketData.TroopsPurchasesDailyLimit - user.BlackMarket.TroopsPurchasesCount;
    }

    private static TimeSpan GetLeftTimeToUnlockBuying(UserReadGuard user)
    {
      DateTime dateTime;
      DateTime utcNow = AppModel.ServerTime.UtcNow;
      dateTime = utcNow.Date.AddDays(1.0);
      // Measured from the user's normalization time to the next midnight of the server's UTC date;
      // for example, a normalization at 18:00 gives 6 hours.
      return dateTime - user.Normalization.Time;
    }

    protected override ITabContext<UnitShopBaseContext.Tab> CreateQueueTab()
    {
      return (ITabContext<UnitShopBaseContext.Tab>) new UnitShopQueueTabContext();
    }

    protected override ITabContext<UnitShopBaseContext.Tab> CreateUnitShopTabContext(UnitShopBaseContext.Tab tab)
    {
      return (ITabContext<UnitShopBaseContext.Tab>) new MilitaryUnitShopTabContext(tab, new Action<int>(this.OnItemSelect));
    }

    protected override void OnEnabled()
    {
      // Clears the selection as soon as the context is enabled, then listens for tab changes;
      // OnDisabled removes the same handler.
      this.OnTabChange();
      this.RootTabs.OnTabChanged += new Action(this.OnTabChange);
    }

    private void OnTabChange()
    {
      // -1 stands for "nothing selected" and matches no item id.
      this.OnItemSelect(-1);
    }

    protected override void OnDisabled()
    {
      this.RootTabs.OnTabChanged -= new Action(this.OnTabChange);
    }

    private void OnItemSelect(int typeId)
    {
      // The buy form is updated before the tab is checked, so it follows the id even when the
      // current tab is not a shop tab.
      this.BuyContext.Set(StaticData.GetObjectType(typeId));
      IContext context = this.RootTabs.Tabs[this.RootTabs.Tabs.Index];
      if (context == null)
        return;
      MilitaryUnitShopTabContext shopTabContext = context as MilitaryUnitShopTabContext;
      if (shopTabContext == null)
      {
        this.ShowSelected.Set(false);
      }
      else
      {
        bool flag = false;
        // Each item is marked selected only when its type id matches, and ShowSelected records
        // whether any item matched, so -1 clears every item.
        foreach (MilitaryUnitShopItemContext unitShopItemContext in shopTabContext.Collection.List.Select<UnitShopItemContext, MilitaryUnitShopItemContext>((Func<UnitShopItemContext, MilitaryUnitShopItemContext>) (item => item as MilitaryUnitShopItemContext)))
        {
          unitShopItemContext.Select(unitShopItemContext.Type.Value.Id == typeId);
          if (unitShopItemContext.Type.Value.Id == typeId)
            flag = true;
        }
        this.ShowSelected.Set(flag);
      }
    }
  }
}
