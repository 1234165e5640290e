/*
 * Prices the alliance technology points still missing for one technology, chosen by State.TechId,
 * and sells them for crystals. Refresh finds the city's current level of that technology, reads
 * that level's static entry, and fills the price, bonus, time and flags. OnPurchase reuses the
 * point shortfall stored by Refresh. A missing city is logged and closes the popup.
 */
namespace Assets.Mobile.ViewModel.Base.Popups
{
  using System;
  using System.Linq;
  using System.Reflection;

  using Core.Dependencies.Logging;
  using Core.Model.Gameplay;
  using Core.Model.Gameplay.Alliances.Cities.Commands;
  using Core.Model.Gameplay.Common;
  using Core.Model.Gameplay.Static;
  using Core.ViewModel.Common.Contextes;
  using Core.ViewModel.Common.Contextes.Core;
  using Core.ViewModel.Common.Misc;

  using Mobile.ViewModel.Base.Helpers;

  public class PurchaseAllianceTechnologyPointsContext : PopupContextRefreshable<PurchaseAllianceTechnologyPointsContext.State>
  {
    /// <summary>
    /// Logger named after the declaring type, used for the missing-city error.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Point shortfall from the last Refresh, used unrounded by OnPurchase.
    /// </summary>
    private double _requiredPoints;

    public readonly IntProperty RequiredTechnologyPoints = new IntProperty();
    public readonly IntProperty Price = new IntProperty();
    public readonly BoolProperty PurchaseOnly = new BoolProperty();
    public readonly BoolProperty HasRequirements = new BoolProperty();
    public readonly FloatProperty InfluenceBonus = new FloatProperty();
    public readonly StringProperty UpgradeTime = new StringProperty();
    public readonly IntProperty BonusValue = new IntProperty();
    public readonly IntProperty TechTypeId = new IntProperty();
    public readonly IntProperty Level = new IntProperty();

    protected override void Subscribe(UserReadGuard user)
    {
      Subscriber.Enable(user.Alliance.City.OnChanged);
    }

    protected override void Refresh(UserReadGuard user)
    {
      if (user.Alliance.City == null)
      {
        Log.Error("City data is null");
        this.ClosePopup();
        return;
      }

      var cityData = user.Alliance.City;
      var technologyData = cityData.Technology.Technologies.FirstOrDefault(technology => technology.TypeId == this.CurrentState.TechId);
      var staticTechData = StaticData.Current.AllianceCityData.GetTechnologyType(this.CurrentState.TechId);
      // A technology the city has not researched yet counts as level 0. Price and time come from
      // this level's entry, while BonusValue and Level show level + 1.
      var level = technologyData?.Level ?? 0;
      var cityTechLevelData = staticTechData.GetLevelInfo(level);
      // Without static info for this level, Refresh stops early and the properties keep the values
      // from the previous refresh.
      if (cityTechLevelData == null)
      {
        return;
      }

      // True only when no technology is being researched; a running research makes PurchaseOnly
      // and HasRequirements true.
      var hasResourceInBuilding = cityData.Technology.ResearchingTechnologies.Count == 0;

      // For example, a price of 500 points with 200 in the city gives 300, and a crystal rate of
      // 0.5 makes Price 150 after truncation.
      this._requiredPoints = cityTechLevelData.AllianceTechPointsPrice - cityData.Resources.TechPoints;

      this.TechTypeId.Set(this.CurrentState.TechId);
      this.InfluenceBonus.Set((float)cityTechLevelData.InfluenceBonus);
      this.PurchaseOnly.Set(
        AllianceCityHelper.GetIfCanUpgrade(user) == false || hasResourceInBuilding == false);
      this.BonusValue.Set(
        (int)AllianceCityHelper.GetBonusValue(staticTechData, level + 1));
      this.UpgradeTime.Set(FormatHelper.GetDateTimeString(
        TimeSpan.FromSeconds(cityTechLevelData.ConstructionSeconds), DateFormatModes.ThreeValues));

      this.RequiredTechnologyPoints.Set((int)this._requiredPoints);
      this.Price.Set(
        (int)(this._requiredPoints * StaticData.Current.AllianceCityData.AllianceTechPointsPriceCrystals));
      this.HasRequirements.Set(hasResourceInBuilding == false);
      this.Level.Set(level + 1);
    }

    public void OnPurchase()
    {
      var param = new MiniBankHelper.Params
      {
        Price =
          Resources.FromGoldMoney(
            this._requiredPoints * StaticData.Current.AllianceCityData.AllianceTechPointsPriceCrystals)
      };

      // The second argument is true only when PurchaseOnly is false, i.e. when upgrading is
      // allowed and nothing is being researched.
      var cmd = new BuyTechPointsCmd(this.CurrentState.TechId, this.PurchaseOnly == false);
      param.OnOkCallback = cmd.IfFinished(this.ClosePopup).Execute;

      MiniBankHelper.ValidatePurchase(param);
    }

    public class State
    {
      public int TechId;
    }
  }
}
