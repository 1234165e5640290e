/*
 * Describes one reward step of an alliance mission: the points it needs, the chest for that step,
 * whether the mission has reached it, and any alliance cash and tech points the chest grants. Set
 * reads the step thresholds for the mission's stats type and the chest item id for the step index
 * from static alliance data, then passes the index and item id on to the nested chest context,
 * which lists the chest contents.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceMissionForm
{
  public class AllianceMissionBonusItemContext : SimpleContext, ISettableContext2<AllianceMissionBonusItemContext.Params>
  {
    public class Params
    {
      public AllianceMission Mission;
      public int Index;
    }

    public readonly BoolProperty LastElemenet = new BoolProperty();
    public readonly BoolProperty StepBonusState = new BoolProperty();
    public readonly DoubleProperty Points = new DoubleProperty();
    public readonly StringProperty ChestName = new StringProperty();
    public readonly DoubleProperty CashCount = new DoubleProperty();
    public readonly DoubleProperty TechPointsCount = new DoubleProperty();
    public readonly AllianceMissionChestContext Chest = new AllianceMissionChestContext();

    /// <summary>
    /// True only when the step's chest grants alliance resources and the player's alliance has a
    /// city.
    /// </summary>
    public bool HasAllianceBonus { get; private set; }

    public void Set(UserReadGuard user, Params data)
    {
      // Reset first so a null mission leaves the flag false; the other properties keep their
      // earlier values in that case.
      this.HasAllianceBonus = false;
      if (data.Mission == null)
        return;
      // Index is used for both lists, so it must be in range for this stats type's thresholds and
      // for MissionItemIdByStep.
      List<double> stepsListByType = StaticData.Current.AllianceData.MissionStepsByStatsType[(int) data.Mission.StatsType];
      BlackMarketItemId blackMarketItemId = (BlackMarketItemId) StaticData.Current.AllianceData.MissionItemIdByStep[data.Index];
      this.Points.Set(stepsListByType[data.Index]);
      AllianceMissionChestContext chestContext = this.Chest;
      UserReadGuard chestUser = user;
      AllianceMissionChestContext.Params chestParams = new AllianceMissionChestContext.Params();
      chestParams.Index = data.Index;
      BlackMarketItemId itemId = blackMarketItemId;
      chestParams.ItemId = new BlackMarketItemId?(itemId);
      chestContext.Set(chestUser, chestParams);
      // A step counts as reached when the threshold of the last completed step (one-based) is at
      // least this step's points; 0 means none completed. Example: thresholds [100, 250, 500] and
      // LastCompletedStep 2 give 250, so steps 0 and 1 are reached and step 2 is not.
      this.StepBonusState.Set(data.Mission.LastCompletedStep != 0 && stepsListByType[data.Mission.LastCompletedStep - 1] >= this.Points);
      // Marks the final threshold of this stats type.
      this.LastElemenet.Set(data.Index == stepsListByType.Count - 1);
      this.ChestName.Set(GetChestName(blackMarketItemId));
      UserPrize staticBonusPack = StaticData.Current.BlackMarketData.StaticBonusPacks[(int) blackMarketItemId];
      // Needs a pack with alliance resources and an alliance city; otherwise both amounts below
      // are set to 0.
      this.HasAllianceBonus = staticBonusPack != null && staticBonusPack.AllianceResources != null && user.Alliance.City.HasAllianceCity;
      this.CashCount.Set(!this.HasAllianceBonus ? 0.0 : staticBonusPack.AllianceResources.Cash);
      this.TechPointsCount.Set(!this.HasAllianceBonus ? 0.0 : staticBonusPack.AllianceResources.TechPoints);
      this.HasAllianceBonus |= this.CashCount > 0.0 || this.TechPointsCount > 0.0;
    }

    /// <summary>
    /// Maps the four mission step packs to their chest title keys; any other id falls back to the
    /// first step's title.
    /// </summary>
    private static string GetChestName(BlackMarketItemId itemId)
    {
      string key;
      switch (itemId)
      {
        case BlackMarketItemId.StaticBonusPackAllianceMissionStep1:
          key = "forms-allianceMissionForm-chestType-type1";
          break;
        case BlackMarketItemId.StaticBonusPackAllianceMissionStep2:
          key = "forms-allianceMissionForm-chestType-type2";
          break;
        case BlackMarketItemId.StaticBonusPackAllianceMissionStep3:
          key = "forms-allianceMissionForm-chestType-type3";
          break;
        case BlackMarketItemId.StaticBonusPackAllianceMissionStep4:
          key = "forms-allianceMissionForm-chestType-type4";
          break;
        default:
          key = "forms-allianceMissionForm-chestType-type1";
          break;
      }
      return Localizer.Instance.Localize(key);
    }
  }
}
