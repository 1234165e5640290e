/*
 * Shows how much alliance cash is still missing for the next alliance-city level and sells that
 * shortfall for crystals. Initialize fills two fixed downgrade-return percentages from static
 * data. Refresh re-derives the shortfall, its crystal price and the flags from the current city
 * and the popup State. It closes the popup when there is no city, an upgrade is already running,
 * or nothing is missing. OnPurchase reuses the shortfall stored by the last Refresh, so Refresh
 * has to run before a purchase.
 */
namespace Assets.Mobile.ViewModel.Base.Popups
{
  using System;

  using Core.Model.Gameplay;
  using Core.Model.Gameplay.Common;
  using Core.Model.Gameplay.Static;
  using Core.Model.Gameplay.Users;
  using Core.ViewModel.Common.Contextes;
  using Core.ViewModel.Common.Contextes.Core;
  using Core.ViewModel.Common.Misc;

  using Mobile.ViewModel.Base.Helpers;

  public class PurchaseAllianceCashPopupContext : PopupContextRefreshable<PurchaseAllianceCashPopupContext.State>
  {
    /// <summary>
    /// Missing cash from the last Refresh, kept as a double so OnPurchase prices the exact amount;
    /// the Int properties only hold truncated or rounded copies.
    /// </summary>
    private double _requiredCash;

    public readonly IntProperty RequiredAllianceCash = new IntProperty();
    public readonly IntProperty Price = new IntProperty();
    public readonly BoolProperty CanUpgrade = new BoolProperty();
    public readonly BoolProperty HasRequirements = new BoolProperty();
    public readonly IntProperty InfluenceBonus = new IntProperty();
    public readonly StringProperty UpgradeTime = new StringProperty();
    public readonly IntProperty ResourcesReturnValue = new IntProperty();
    public readonly IntProperty ResourcesReturnUpgradeValue = new IntProperty();

    protected override void Subscribe(UserReadGuard user)
    {
      Subscriber.Enable(user.Alliance.City.OnChanged);
    }

    protected override void Initialize(UserReadGuard user)
    {
      this.ResourcesReturnValue.Set(
        (int)(StaticData.Current.AllianceCityData.DowngradeReturnResourceCoeff * 100));
      this.ResourcesReturnUpgradeValue.Set(
        (int)(StaticData.Current.AllianceCityData.DowngradeWhenUpgradeReturnResourcesCoeff * 100));
    }

    protected override void Refresh(UserReadGuard user)
    {
      if (user.Alliance.City == null || user.Alliance.City.UpgradeFinishTime != null)
      {
        this.ClosePopup();
        return;
      }

      var staticData = StaticData.Current.AllianceCityData;
      var cityLevelData = staticData.GetCityLevelInfo(user.Alliance.City.Level + 1);
      var allianceCityData = user.Alliance.City;

      // Shortfall toward the next level's price. For example, a price of 1000 with 700 already in
      // the city gives 300, and a crystal rate of 2 makes Price 600.
      this._requiredCash = cityLevelData.UpgradePriceCash - allianceCityData.Resources.Cash;
      // Any value at or below double.Epsilon, a surplus included, means there is nothing left to
      // buy.
      if (this._requiredCash <= double.Epsilon)
      {
        this.ClosePopup();
        return;
      }

      // True for NotEnoughResources or CanBeBought status; HasRequirements is set only when this
      // is false while State allows upgrading.
      var hasEnoughResources
        = allianceCityData.Buyable.Status == BuyableStatus.NotEnoughResources ||
          allianceCityData.Buyable.Status == BuyableStatus.CanBeBought;

      this.InfluenceBonus.Set(cityLevelData.StaticInfluenceBonus);
      this.CanUpgrade.Set(this.CurrentState.CanUpgrade && hasEnoughResources);
      this.UpgradeTime.Set(FormatHelper.GetDateTimeString(
        TimeSpan.FromHours(cityLevelData.UpgradeTimeHrs),
        DateFormatModes.ThreeValues));
      this.RequiredAllianceCash.Set((int)this._requiredCash);
      this.Price.Set((int)Math.Round(this._requiredCash * staticData.AllianceCashPriceCrystals));
      this.HasRequirements.Set(hasEnoughResources == false && this.CurrentState.CanUpgrade);
    }

    public void OnPurchase()
    {
      var param = new MiniBankHelper.Params
      {
        Price = Resources.FromGoldMoney(
          this._requiredCash * StaticData.Current.AllianceCityData.AllianceCashPriceCrystals)
      };

      // The command takes the CanUpgrade flag as shown now, and its Execute, chained with
      // ClosePopup through IfFinished, becomes the OK callback given to
      // MiniBankHelper.ValidatePurchase.
      var cmd =
        new Core.Model.Gameplay.Alliances.Cities.Commands.BuyCashCmd((bool)this.CanUpgrade);
      param.OnOkCallback = cmd.IfFinished(this.ClosePopup).Execute;

      MiniBankHelper.ValidatePurchase(param);
    }

    public class State
    {
      public bool CanUpgrade;
    }
  }
}
