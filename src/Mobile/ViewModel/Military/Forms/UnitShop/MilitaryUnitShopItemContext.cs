/*
 * Provides the view state for one row of the military unit shop. Set(State) stores the unit type,
 * the selection callback and whether the row belongs to the black market; Refresh then fills in
 * name, category, lock state, stat strings and progress bars, the sale percent and required
 * objects. Selection goes both ways: OnSelectCallback reports either this type id or -1 to the
 * owner, and the owner marks rows through Select.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.UnitInfo;
using Assets.Mobile.ViewModel.Base.Forms.UnitShop;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using System;
using System.Linq;
using UnityEngine;

namespace Assets.Mobile.ViewModel.Military.Forms.UnitShop
{
  public class MilitaryUnitShopItemContext : UnitShopItemContext, ISettableContext<MilitaryUnitShopItemContext.State>
  {
    /// <summary>
    /// Chooses the price source in CheckDiscount and the UnitSource passed to
    /// RequiredObjectsContext.
    /// </summary>
    protected bool IsBlackMarket;
    public readonly UnitRequiredObjectsContext RequiredObjectsContext = new UnitRequiredObjectsContext();
    public readonly LongProperty BoughtCount = new LongProperty();
    public readonly IntProperty SalePercent = new IntProperty();
    public readonly BoolProperty IsSelected = new BoolProperty();
    public readonly DoubleProperty AttackProgress = new DoubleProperty();
    public readonly DoubleProperty DefenseProgress = new DoubleProperty();
    public readonly DoubleProperty ReconProgress = new DoubleProperty();
    public readonly StringProperty Speed = new StringProperty();
    public readonly StringProperty Capacity = new StringProperty();
    public readonly StringProperty Consumption = new StringProperty();
    public readonly BoolProperty IsStrategic = new BoolProperty();
    public readonly IntProperty GroupSize = new IntProperty();
    public readonly IntProperty MaxBonus = new IntProperty();
    public readonly IntProperty UnitId = new IntProperty();
    private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Assigned directly in Set, so each Set replaces the previous handler rather than adding
    /// another.
    /// </summary>
    private event Action<int> OnSelect;

    public void Set(MilitaryUnitShopItemContext.State state)
    {
      this.Set(state.Type);
      this.UnitId.Set(state.Type.Id);
      this.OnSelect = state.OnSelectCallback;
      this.IsBlackMarket = state.IsBlackMarket;
    }

    protected override void Refresh(UserReadGuard user)
    {
      // Rows without a type are left as they are.
      if (this.Type.Value == null)
        return;
      this.Name.Set(TroopsHelper.GetTroopNameString(user, this.Type.Value));
      this.TroopCategoryId.Set((int) TroopsItemHelper.GetTroopType(this.Type.Value.Id));
      this.IsAvailable.Set(!user.Buying.GetBuyingObject((SceneObjectType) this.Type).Buyable.IsLocked);
      this.RefreshUnitKindInfo(user);
      this.CheckDiscount(user);
      this.RequiredObjectsContext.Set(user, this.Type.Value, !this.IsBlackMarket ? UnitInfoContext.UnitSource.Shop : UnitInfoContext.UnitSource.BlackMarket);
      this.TypeId.Set(this.Type.Value.Id);
    }

    protected virtual void CheckDiscount(UserReadGuard user)
    {
      Assets.Core.Model.Gameplay.Common.Resources resources;
      if (this.IsBlackMarket)
      {
        StaticBlackMarketData blackMarketData = StaticData.Current.BlackMarketData;
        // Single needs exactly one TroopTypes entry with this type id; none or several throws
        // InvalidOperationException.
        BlackMarketTroopsType blackMarketTroopsType = blackMarketData.TroopTypes.Single<BlackMarketTroopsType>(type => (int) type.TroopsTypeId == this.Type.Value.Id);
        resources = blackMarketTroopsType.Price;
      }
      else
        resources = user.Shop.GetInstantPrice(this.Type.Value, 1);
      // On a null price an error is logged and SalePercent keeps its previous value.
      if (resources == null)
        MilitaryUnitShopItemContext.Log.Error("Price is null");
      else
        this.SalePercent.Set(!MathHelper.IsGreaterThanZero(resources.GoldMoney - 1.0) ? 0 : (int) user.GlobalEvents.StaticDiscounts.BlackMarket);
    }

    protected override void RefreshUnitKindInfo(UserReadGuard user)
    {
      this.Speed.Set(TroopsHelper.GetSpeedString(user, this.Type, TroopsOwnerType.Own));
      this.Capacity.Set(TroopsHelper.GetCapacityString(user, this.Type, TroopsOwnerType.Own));
      this.Consumption.Set(TroopsHelper.GetConsumptionString(user, this.Type, TroopsOwnerType.Own));
      SupportParameters supportParameters = this.Type.Value.TroopsInfo.SupportParameters;
      // A unit counts as strategic only when it has SupportParameters; otherwise the group size
      // and bonus are 0.
      this.IsStrategic.Set(supportParameters != null);
      this.GroupSize.Set(supportParameters != null ? supportParameters.Capacity : 0);
      // MaxBonus is the largest of the three maximums; for example, 30, 45 and 20 give 45.
      this.MaxBonus.Set(supportParameters != null ? (int) Mathf.Max(new float[3]{ (float) supportParameters.MaxAttack, (float) supportParameters.MaxDefence, (float) supportParameters.MaxIntelligence }) : 0);
      double pureReconPower = user.Troops.GetPureReconPower(this.Type.Value);
      // The unit flags come from level-1 battle parameters, while the progress values use powers
      // from user.Troops.
      TroopsLevelInfo levelInfo = this.Type.Value.TroopsInfo.GetLevelInfo<TroopsLevelInfo>(1);
      // Recon units never count as attacking, even with a positive attack value.
      this.IsAttackingUnit.Set(this.Type.Value.TroopsInfo.KindId != TroopsKindId.Recon && levelInfo.BattleParameters.Attack > 0.0);
      this.IsDefensiveUnit.Set(levelInfo.BattleParameters.GetAverageDefence() > 0.0);
      this.IsReconUnit.Set(this.Type.Value.TroopsInfo.KindId == TroopsKindId.Recon && pureReconPower > 0.0);
      // A stat string is empty whenever its flag is false, so the view can hide it.
      this.Attack.Set(!this.IsAttackingUnit.Value ? string.Empty : TroopsHelper.GetAttackString(user, this.Type, TroopsOwnerType.Own, false));
      this.Defense.Set(!this.IsDefensiveUnit.Value ? string.Empty : TroopsHelper.GetDefenderString(user, this.Type, TroopsOwnerType.Own, false));
      this.ReconDefense.Set(!this.IsReconUnit.Value ? string.Empty : TroopsHelper.GetReconString(user, this.Type, TroopsOwnerType.Own, false));
      double attackPower = user.Troops.GetAttackPower(this.Type.Value);
      double reconPower = user.Troops.GetReconPower(this.Type.Value);
      double infantryDefence = user.Troops.GetDefenderPower(this.Type.Value, TroopsGroupId.Infantry);
      double armouredDefence = user.Troops.GetDefenderPower(this.Type.Value, TroopsGroupId.Armoured);
      double artilleryDefence = user.Troops.GetDefenderPower(this.Type.Value, TroopsGroupId.Artillery);
      double aerospaceDefence = user.Troops.GetDefenderPower(this.Type.Value, TroopsGroupId.Aerospace);
      // A plain average of the four group defences; for example, 100, 200, 300 and 400 give 250.
      double averageDefence = (infantryDefence + armouredDefence + artilleryDefence + aerospaceDefence) / 4.0;
      this.AttackProgress.Set(TroopsHelper.GetProgressValue(attackPower, TroopsHelper.MaxAttackProgress));
      this.DefenseProgress.Set(TroopsHelper.GetProgressValue(averageDefence, TroopsHelper.MaxDefenceProgress));
      // Recon progress uses a fixed ceiling of 2000, while attack and defence use TroopsHelper
      // constants.
      this.ReconProgress.Set(TroopsHelper.GetProgressValue(reconPower, 2000.0));
    }

    public void Select(bool select)
    {
      this.IsSelected.Set(select);
    }

    public void OnSelectCallback()
    {
      if (this.OnSelect == null)
        return;
      // Tapping a row that is already selected, or one that still shows requirements, sends -1 and
      // clears the selection; otherwise the row's own id is sent.
      if (this.IsSelected.Value || this.RequiredObjectsContext.ShowRequired.Value)
      {
        this.OnSelect(-1);
      }
      else
      {
        this.OnSelect(this.Type.Value.Id);
      }
    }

    /// <summary>
    /// Input for Set: the unit type, the owner's selection callback, and the black-market flag.
    /// </summary>
    public class State
    {
      public SceneObjectType Type;
      public Action<int> OnSelectCallback;
      public bool IsBlackMarket;
    }
  }
}
