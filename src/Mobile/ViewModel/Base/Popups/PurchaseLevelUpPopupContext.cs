/*
 * Offers the player the experience missing for the next level, bought from the black market with
 * gold. Refresh works out progress inside the current level from the cumulative PointsForLevel
 * table, caps the buyable amount at the configured limit, and stores the shop's experience price.
 * OnClick spends that stored price. IsExperiencePurchasingAvailable gates both the popup and the
 * table lookups, and Refresh closes the popup when it fails.
 */
namespace Assets.Mobile.ViewModel.Base.Popups
{
  using Assets.Core.Model;
  using Assets.Core.Model.Gameplay;
  using Assets.Core.Model.Gameplay.Common;
  using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
  using Assets.Core.Model.Gameplay.Static;
  using Assets.Core.ViewModel.Common.Contextes;
  using Assets.Core.ViewModel.Common.Contextes.Core;
  using Assets.Mobile.ViewModel.Base.Helpers;

  using UnityEngine;

  using Resources = Assets.Core.Model.Gameplay.Common.Resources;

  /// <summary>
  /// DTO for PurchaseLevelUpPopup
  /// </summary>
  public class PurchaseLevelUpPopupContext : PopupContextRefreshable
  {
    /// <summary>
    /// Price of the experience purchase
    /// </summary>
    public readonly LongProperty ResourceCount = new LongProperty();
    
    /// <summary>
    /// Current Experience Limit
    /// </summary>
    public readonly IntProperty ExperienceLimit = new IntProperty();

    /// <summary>
    /// Required Experience for next level
    /// </summary>
    public readonly LongProperty RequiredExperience = new LongProperty();

    /// <summary>
    /// Current Level
    /// </summary>
    public readonly IntProperty Level = new IntProperty();

    /// <summary>
    /// Target Level
    /// </summary>
    public readonly IntProperty TargetLevel = new IntProperty();

    /// <summary>
    /// Experience texts
    /// </summary>
    public readonly StringProperty Experience = new StringProperty();

    /// <summary>
    /// Function for displaying the exceeded limitation
    /// </summary>
    public readonly BoolProperty LimitIsReached = new BoolProperty();

    /// <summary>
    /// Current Level Experience Progress
    /// </summary>
    public readonly FloatProperty LevelProgress = new FloatProperty();

    /// <summary>
    /// Limit Experience Progress
    /// </summary>
    public readonly FloatProperty LimitProgress = new FloatProperty();

    /// <summary>
    /// Whether the purchasable experience is enough for the next level
    /// </summary>
    public readonly BoolProperty EnoughForNewLevel = new BoolProperty();

    /// <summary>
    /// Price from the last Refresh; OnClick passes it on unchanged.
    /// </summary>
    private Resources _resources = new Resources();

    protected override void Subscribe(UserReadGuard user)
    {
      Subscriber.Enable(user.Experience.OnChanged);
    }

    protected override void Refresh(UserReadGuard user)
    {
      if (IsExperiencePurchasingAvailable(user) == false)
      {
        ClosePopup();
        return;
      }

      var userExp = user.Experience.Experience;
      var userLvlData = StaticData.Current.UserLevelData.PointsForLevel;
      var userLvl = user.Experience.Level;
      // PointsForLevel holds cumulative totals. For example, with [100, 250, 450], level 1 and 180
      // experience, this gives max 250 and min 100, progress 80 of 150, and 70 required. The
      // availability check above keeps userLvl below the table length.
      long expMaxCurLvl = userLvlData[userLvl];
      long expMinCurLvl = userLvl <= 0 ? 0 : userLvlData[userLvl - 1];
      long expForNewLevel = userExp - expMinCurLvl;
      long expForMaxCurLvl = expMaxCurLvl - expMinCurLvl;
      long requiredExp = expForMaxCurLvl - expForNewLevel; 
      var limit = AppModel.Settings.Features.BlackMarket.SaleableExperienceMaxCount;
      // Mathf.Min with an int and a long uses the float overload, so pruchased is a float and
      // LimitProgress below is a float ratio. With a limit of 50 in the example, it is (80 + 50) /
      // 150, about 0.87.
      var pruchased = Mathf.Min(limit, requiredExp);
      

      this.Level.Set(userLvl);
      this.TargetLevel.Set(userLvl + 1);
      this.Experience.Set(string.Format("{0}/{1}", expForNewLevel, expForMaxCurLvl));
      this.LevelProgress.Set(expForNewLevel / (float)expForMaxCurLvl);
      this.RequiredExperience.Set(requiredExp);
      this.ExperienceLimit.Set(limit);
      // With the example's 70 required and a limit of 50, this is true and EnoughForNewLevel is
      // false.
      this.LimitIsReached.Set(this.RequiredExperience > limit);
      this.LimitProgress.Set((expForNewLevel + pruchased) / expForMaxCurLvl);

      this._resources = user.Shop.GetExperiencePrice();
      this.ResourceCount.Set((long)this._resources.GoldMoney);
      this.EnoughForNewLevel.Set(requiredExp <= limit);
    }

    public void OnClick()
    {
      // The popup closes before validation, so the OK callback only runs the command and closes
      // nothing.
      this.Close(false);
      MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
      {
        Price = this._resources,
        OnOkCallback =
          new BuyExperienceCmd().Execute
      });
    }

    /// <summary>
    /// True only when the feature is enabled, the level is below SaleableExperienceMaxLevel (0
    /// means no cap), and the level is still a valid index into PointsForLevel.
    /// </summary>
    public static bool IsExperiencePurchasingAvailable(UserReadGuard user)
    {
      var maxLevel = AppModel.Settings.Features.BlackMarket.SaleableExperienceMaxLevel;
      return AppModel.Settings.Features.BlackMarket.SaleableExperienceEnabled &&
             (maxLevel == 0 || user.Experience.Level < maxLevel) &&
             user.Experience.Level < StaticData.Current.UserLevelData.PointsForLevel.Length;
    }
  }
}
