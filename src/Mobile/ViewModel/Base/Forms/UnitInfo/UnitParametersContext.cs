/*
 * Builds the display state of a unit-info form for one troop type by computing raw combat and
 * logistics values and then filling the string, bool, int and progress properties that the view
 * reads. Set is the entry point. It resolves a building level when none is given, splits the given
 * type from its regular counterpart, then runs SetUnitParams, SetUnitInfo and SetAllProgresses in
 * that order, because the last two read the private fields the first one fills. Defence text comes
 * either from a building's flat bonus or from per-group unit values. Strategist types show a
 * current-to-maximum range, and foreign owners see base values with an unknown bonus.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Forms.UnitInfo
{
  public class UnitParametersContext : SimpleContext
  {
    /// <summary>
    /// Cached raw values written by SetUnitParams and read afterwards by SetUnitInfo,
    /// SetAllProgresses and the string helpers, so they are only meaningful after SetUnitParams has
    /// run in the current Set call.
    /// </summary>
    private double _recon;
    private double _attack;
    private double _infantryDef;
    private double _armouredDef;
    private double _artilleryDef;
    private double _aerospaceDef;
    private double _speed;
    private double _capacity;
    private Resources _consumption;
    /// <summary>
    /// Optional location; when it resolves for the user, the defender powers are computed against
    /// it through the three-argument GetDefenderPower overload.
    /// </summary>
    protected UserRef<Location> EmitteRef;
    public readonly ContextList<RelatedObjItemContext> StrategistGroup = new ContextList<RelatedObjItemContext>();
    public readonly BoolProperty ShowAttack = new BoolProperty();
    public readonly BoolProperty SimpleAttackVisibility = new BoolProperty();
    public readonly BoolProperty ShowStrategist = new BoolProperty();
    public readonly IntProperty ReconAttackerBar = new IntProperty();
    public readonly IntProperty UnitBattleType = new IntProperty();
    public readonly BoolProperty IsRobot = new BoolProperty();
    public readonly BoolProperty ShowTrainingTime = new BoolProperty();
    public readonly DoubleProperty AttackProgress = new DoubleProperty();
    public readonly DoubleProperty ReconProgress = new DoubleProperty();
    public readonly DoubleProperty DefInfProgress = new DoubleProperty();
    public readonly DoubleProperty DefArmProgress = new DoubleProperty();
    public readonly DoubleProperty DefArtProgress = new DoubleProperty();
    public readonly DoubleProperty DefAirProgress = new DoubleProperty();
    public readonly DoubleProperty SpeedProgress = new DoubleProperty();
    public readonly DoubleProperty CapacityProgress = new DoubleProperty();
    public readonly DoubleProperty ConsumptionProgress = new DoubleProperty();
    public readonly DoubleProperty TrainingTimeProgress = new DoubleProperty();
    public readonly StringProperty Attack = new StringProperty();
    public readonly StringProperty DefFromInfantry = new StringProperty();
    public readonly StringProperty DefFromArmored = new StringProperty();
    public readonly StringProperty DefFromArtillery = new StringProperty();
    public readonly StringProperty DefFromAir = new StringProperty();
    public readonly StringProperty StrategistUnitsCapacity = new StringProperty();
    public readonly StringProperty Speed = new StringProperty();
    public readonly StringProperty Capacity = new StringProperty();
    public readonly StringProperty Consumption = new StringProperty();
    public readonly StringProperty TrainingTime = new StringProperty();
    public readonly StringProperty StrategistMaxBonus = new StringProperty();
    private TroopsOwnerType _troopsOwnerType;
    private BuildingLevelInfo _buildingLevelInfo;
    /// <summary>
    /// Kept for the training-time visibility check, which needs the army source.
    /// </summary>
    private UnitInfoContext.UnitSource _source;
    /// <summary>
    /// Holds the regular counterpart when TroopsHelper returns one, otherwise the given type; the
    /// category check for training-time visibility is made on this type.
    /// </summary>
    private SceneObjectType _type;
    /// <summary>
    /// Holds the given type only when it has a regular counterpart, otherwise null.
    /// </summary>
    private SceneObjectType _mutantType;

    /// <summary>
    /// Passed through to the training-time string and divided by 13000 for its progress bar.
    /// </summary>
    public long UnitTrainingTime { get; private set; }

    /// <summary>
    /// Every call overwrites the cached values, so one instance can be refilled for another troop
    /// type.
    /// </summary>
    public void Set(UserReadGuard user, SceneObjectType currentTroopType, long unitTrainingTime, UnitInfoContext.UnitSource source, TroopsOwnerType troopsOwnerType, BuildingLevelInfo buildingLevelInfo = null, UserRef<Location> emitterRef = default(UserRef<Location>))
    {
      _mutantType = null;
      _troopsOwnerType = troopsOwnerType;
      _source = source;
      EmitteRef = emitterRef;
      UnitTrainingTime = unitTrainingTime;

      List<int> buildingTypeIds;
      // The lookup happens only when the caller passed no level info and the troop type is listed
      // as produced by some building; the first listed building is used.
      if (StaticData.Current.TroopsTypeIdToBuildingTypeIds.TryGetValue(currentTroopType.Id, out buildingTypeIds) && buildingLevelInfo == null)
      {
        SceneObjectType objectType = StaticData.GetObjectType(buildingTypeIds[0]);
        if (objectType != null)
        {
          // FindIndex gives the zero-based index of the first level that produces this troop, or
          // -1; adding one makes a match at index 2 request level 3, while no match requests 0.
          int id = Array.FindIndex(objectType.BuildingInfo.LevelInfos, l =>
          {
            var troopsTypeId = l.TroopsTypeId;
            return troopsTypeId == currentTroopType.Id && troopsTypeId.HasValue;
          }) + 1;
          buildingLevelInfo = objectType.BuildingInfo.GetLevelInfo(id);
        }
      }
      _buildingLevelInfo = buildingLevelInfo;
      // Example: if the helper maps a given type M to R, then _type is R, _mutantType is M and
      // type is M; if it returns null, _type is the given type and _mutantType is null. In both
      // cases the displayed values come from the given type.
      var regularTroopType = TroopsHelper.GetRegularTroopIfCurrentMuntant(currentTroopType);
      _type = regularTroopType ?? currentTroopType;
      _mutantType = regularTroopType == null ? null : currentTroopType;
      var type = _mutantType ?? _type;
      // Order matters: SetUnitInfo and SetAllProgresses read the fields that SetUnitParams fills.
      SetUnitParams(user, type);
      SetUnitInfo(user, type);
      SetAllProgresses(type);
    }

    private void SetUnitInfo(UserReadGuard user, SceneObjectType troopsType)
    {
      // Building defence applies only when level info exists and carries defence bonus points.
      bool isDefBuilding = _buildingLevelInfo != null && _buildingLevelInfo.DefenceBonusPoints.HasValue;
      UnitBattleType.Set((int)troopsType.TroopsInfo.KindId);

      // The full parameter view is built only for non-building types that have troop info and are
      // outside the Robots group; every other type takes the reduced branch at the end.
      if (troopsType.BuildingInfo == null && troopsType.TroopsInfo != null && troopsType.TroopsInfo.GroupId != TroopsGroupId.Robots)
      {
        IsRobot.Set(false);
        ShowAttack.Set(troopsType.TroopsInfo.KindId != TroopsKindId.Recon);
        ReconAttackerBar.Set(troopsType.TroopsInfo.KindId == TroopsKindId.Recon ? 1 : 0);

        // The cast truncates toward zero, so an attack of 12.7 is shown as 12 and an attack of 0.6
        // counts as zero.
        double intAtt = (int)_attack;
        // Support parameters mark a strategist unit, which shows ranges from the current value up
        // to the current value plus its maximum support bonus.
        if (troopsType.TroopsInfo.SupportParameters != null)
        {
          ShowStrategist.Set(true);

          StrategistUnitsCapacity.Set(String.Format("{0} {1}",
            troopsType.TroopsInfo.SupportParameters.Capacity, Localizer.Instance.Localize("forms-unitInfo-strategistBonusMeasures")));

          // One state per support type, each carrying the bonus this strategist gives to that
          // type.
          StrategistGroup.Set(user.Troops.GetStrategySupportTypes(troopsType).Select(j =>
          {
            var strategist = new RelatedObjItemContext.SupportGroupUnitState();
            strategist.SupportGroupUnitType = j;
            strategist.Bonus = user.Troops.GetStrategySupportBonus(troopsType, (TroopsTypeId)j.Id);
            return strategist;
          }));

          // Defensive strategists keep the plain attack line visible; the other strategist kinds
          // show their attack or recon as a range instead.
          SimpleAttackVisibility.Set(troopsType.TroopsInfo.KindId == TroopsKindId.Defensive);

          switch (troopsType.TroopsInfo.KindId)
          {
            case TroopsKindId.Attacking:
              double maxAttValue = troopsType.TroopsInfo.SupportParameters.MaxAttack;
              // Example: an attack truncated to 12 with MaxAttack 5 passes 12 and 17 to the
              // localized range text.
              Attack.SetLocalizedValue("forms-unitInfo-strategistParameterValue", intAtt, maxAttValue + intAtt);
              StrategistMaxBonus.Set(string.Format("+{0} {1}", troopsType.TroopsInfo.SupportParameters.MaxAttack, Localizer.Instance.Localize("forms-unitInfo-strategistBonusAttackType")));
              // детальная информация
              SetUnitDefence(user, troopsType);
              break;
            case TroopsKindId.Defensive:
              // A defence value of 40 with MaxDefence 10 is shown as the range 40 to 50; with
              // building defence the flat bonus is shown instead and StrategistMaxBonus is left as
              // it was.
              double maxDefValue = troopsType.TroopsInfo.SupportParameters.MaxDefence;
              Attack.Set(intAtt);
              if (isDefBuilding)
              {
                SetBuildingDefence();
              }
              else
              {
                SetDefValue(DefFromInfantry, GetDefValue(TroopsGroupId.Infantry), maxDefValue);
                SetDefValue(DefFromArmored, GetDefValue(TroopsGroupId.Armoured), maxDefValue);
                SetDefValue(DefFromArtillery, GetDefValue(TroopsGroupId.Artillery), maxDefValue);
                SetDefValue(DefFromAir, GetDefValue(TroopsGroupId.Aerospace), maxDefValue);
                StrategistMaxBonus.SetFormat("+{0} {1}", maxDefValue, Localizer.Instance.Localize("forms-unitInfo-strategistBonusDefenseType"));

              }
              break;
            case TroopsKindId.Recon:
              // Recon uses the untruncated recon power, unlike the attack case.
              var recon = _recon;
              var maxReconValue = recon + troopsType.TroopsInfo.SupportParameters.MaxIntelligence;
              Attack.SetLocalizedValue("forms-unitInfo-strategistParameterValue", recon, maxReconValue);
              StrategistMaxBonus.Set(string.Format("+{0} {1}", troopsType.TroopsInfo.SupportParameters.MaxIntelligence, Localizer.Instance.Localize("forms-unitInfo-strategistBonusReconType")));
              SetDefence(user, isDefBuilding, troopsType);
              break;
          }
        }
        else
        {
          ShowStrategist.Set(false);
          SimpleAttackVisibility.Set(true);
          // A truncated attack of zero means the unit is shown by its recon string instead of its
          // attack string.
          Attack.Set(!intAtt.Equals(0.0) ? TroopsHelper.GetAttackString(user, troopsType, _troopsOwnerType, false) : TroopsHelper.GetReconString(user, troopsType, _troopsOwnerType, false));
          SetDefence(user, isDefBuilding, troopsType);
        }

        // Training time appears only for own units opened from the army whose regular type is in
        // the Regular category.
        ShowTrainingTime.Set(_source == UnitInfoContext.UnitSource.Army && _troopsOwnerType == TroopsOwnerType.Own &&
          TroopsItemHelper.GetTroopType(_type.Id) == TroopCategory.Regular);
        SetUnitNonBattleParameters(user, troopsType);
      }
      else
      {
        // Robots, buildings and types without troop info show zero attack and defence only; speed,
        // capacity, consumption and training time are not filled here.
        IsRobot.Set(true);
        Attack.Set(0);
        SetDefence(user, isDefBuilding, troopsType);
      }
    }

    /// <summary>
    /// Fills every cached raw value; the defender powers use the emitter overload when EmitteRef
    /// resolves.
    /// </summary>
    private void SetUnitParams(UserReadGuard user, SceneObjectType troopType)
    {
      var troops = user.Troops;
      _attack = troops.GetAttackPower(troopType);
      _recon = troops.GetReconPower(troopType);

      var defEmitter = EmitteRef.Get(user);

      _infantryDef = defEmitter == null ? troops.GetDefenderPower(troopType, TroopsGroupId.Infantry) : troops.GetDefenderPower(troopType, TroopsGroupId.Infantry, defEmitter);
      _armouredDef = defEmitter == null ? troops.GetDefenderPower(troopType, TroopsGroupId.Armoured) : troops.GetDefenderPower(troopType, TroopsGroupId.Armoured, defEmitter);
      _artilleryDef = defEmitter == null ? troops.GetDefenderPower(troopType, TroopsGroupId.Artillery) : troops.GetDefenderPower(troopType, TroopsGroupId.Artillery, defEmitter);
      _aerospaceDef = defEmitter == null ? troops.GetDefenderPower(troopType, TroopsGroupId.Aerospace) : troops.GetDefenderPower(troopType, TroopsGroupId.Aerospace, defEmitter);

      _speed = troops.GetSpeed(troopType, false);
      _capacity = troops.GetResourcesCapacity(troopType);

      // Consumption is derived by running the resource calculation on a troop stack of exactly one
      // unit of this type.
      var troop = new Troops(troopType.Id, 1L);
      _consumption = NEventBase.CalculateTroopsResources(user, troop);
    }

    private void SetDefence(UserReadGuard user, bool isDefBuilding, SceneObjectType troopType)
    {
      if (isDefBuilding)
      {
        SetBuildingDefence();
      }
      else
      {
        SetUnitDefence(user, troopType);
      }
    }

    /// <summary>
    /// Shows a range from the current value to the current value plus the bonus, e.g. 40 and 10
    /// give 40 and 50.
    /// </summary>
    private static void SetDefValue(StringProperty property, double currValue, double maxValue)
    {
      property.SetLocalizedValue("forms-unitInfo-strategistParameterValue",
         currValue, currValue + maxValue);
    }

    private void SetUnitNonBattleParameters(UserReadGuard user, SceneObjectType troopType)
    {
      Speed.Set(GetSpeedString(user, troopType));
      Capacity.Set(GetCapacityString(user, troopType));
      Consumption.Set(GetConsumptionString(user, troopType));
      // The training-time text uses the raw type id and owner type, independent of the visibility
      // flag set in SetUnitInfo.
      TrainingTime.Set(TroopsHelper.GetTrainingTimeString(user, troopType.Id, UnitTrainingTime, _troopsOwnerType));
    }

    /// <summary>
    /// Writes the same flat bonus to all four defence lines. Invariant culture keeps the decimal
    /// point as a dot whatever the device locale is.
    /// </summary>
    private void SetBuildingDefence()
    {
      if (_buildingLevelInfo == null || !_buildingLevelInfo.DefenceBonusPoints.HasValue)
      {
        return;
      }

      var value = _buildingLevelInfo.DefenceBonusPoints.Value.ToString(CultureInfo.InvariantCulture);
      DefFromInfantry.Set(value);
      DefFromArmored.Set(value);
      DefFromArtillery.Set(value);
      DefFromAir.Set(value);
    }

    private void SetUnitDefence(UserReadGuard user, SceneObjectType troopType)
    {
      DefFromInfantry.Set(GeExtendedDefenceValue(user, troopType, TroopsGroupId.Infantry));
      DefFromArmored.Set(GeExtendedDefenceValue(user, troopType, TroopsGroupId.Armoured));
      DefFromArtillery.Set(GeExtendedDefenceValue(user, troopType, TroopsGroupId.Artillery));
      DefFromAir.Set(GeExtendedDefenceValue(user, troopType, TroopsGroupId.Aerospace));
    }

    /// <summary>
    /// Compares the full cached defence with the pure defence for the group. Passing
    /// useNegativeIfNeed lets a full value below the pure one show as a subtraction.
    /// </summary>
    private string GeExtendedDefenceValue(UserReadGuard user, SceneObjectType troopType, TroopsGroupId groupId)
    {
      var pureDefVal = user.Troops.GetPureDefenderPower(troopType, groupId);
      var fullDef = GetDefValue(groupId);
      return GetParamterString(Math.Round(fullDef, 2), Math.Round(pureDefVal, 2), false, true);
    }

    /// <summary>
    /// Each second-variant group shares its base group's value, e.g. Infantry2 reads the infantry
    /// defence; any other group yields 0.
    /// </summary>
    private double GetDefValue(TroopsGroupId groupId)
    {
      double val = 0;
      switch (groupId)
      {
        case TroopsGroupId.Infantry:
        case TroopsGroupId.Infantry2:
          val = _infantryDef;
          break;
        case TroopsGroupId.Artillery:
        case TroopsGroupId.Artillery2:
          val = _artilleryDef;
          break;
        case TroopsGroupId.Armoured:
        case TroopsGroupId.Armoured2:
          val = _armouredDef;
          break;
        case TroopsGroupId.Aerospace:
        case TroopsGroupId.Aerospace2:
          val = _aerospaceDef;
          break;
      }
      return Math.Round(val, 2);
    }

    private void SetAllProgresses(SceneObjectType troopType)
    {
      // Recon units use recon power on the attack bar; the scales are 2000 for attack, 1000 for
      // each defence, 300 for speed, 1800 for capacity and 12 for the money cost.
      var attack = TroopsHelper.GetProgressValue(troopType.TroopsInfo.KindId != TroopsKindId.Recon ? _attack : _recon, 2000);
      var infDef = TroopsHelper.GetProgressValue(_infantryDef, 1000);
      var armDef = TroopsHelper.GetProgressValue(_armouredDef, 1000);
      var artDef = TroopsHelper.GetProgressValue(_artilleryDef, 1000);
      var aeroDef = TroopsHelper.GetProgressValue(_aerospaceDef, 1000);
      var speed = TroopsHelper.GetProgressValue(_speed, 300);
      // Values under 0.01 are raised by 0.01, so 0 becomes 0.01 and 0.005 becomes 0.015; the
      // attack and defence bars get no such lift.
      speed = speed < 0.01 ? speed + 0.01 : speed;
      var capacity = TroopsHelper.GetProgressValue(_capacity, 1800);
      capacity = capacity < 0.01 ? capacity + 0.01 : capacity;
      var cost = TroopsHelper.GetProgressValue(_consumption.Money, 12);
      cost = cost < 0.01 ? cost + 0.01 : cost;
      // Example: a training time of 6500 gives 0.5.
      var trainingTime = UnitTrainingTime / 13000d;
      trainingTime = trainingTime < 0.01 ? trainingTime + 0.01 : trainingTime;

      SetProgresses(attack, infDef, armDef, artDef, aeroDef, speed, capacity, cost, trainingTime);
    }

    private void SetProgresses(double attack, double infDef, double armDef, double artDef, double aeroDef, double speed, double capacity, double cost, double trainingTime)
    {
      AttackProgress.Set(attack);
      DefInfProgress.Set(infDef);
      DefArmProgress.Set(armDef);
      DefArtProgress.Set(artDef);
      DefAirProgress.Set(aeroDef);
      SpeedProgress.Set(speed);
      CapacityProgress.Set(capacity);
      ConsumptionProgress.Set(cost);
      TrainingTimeProgress.Set(trainingTime);
    }

    private string GetCapacityString(UserReadGuard user, SceneObjectType troopType)
    {
      // Base and full capacity are both rounded to two places before they are compared.
      var basePower = Math.Round(user.Troops.GetPureResourcesCapacity(troopType), 2);
      var fullPower = Math.Round(_capacity, 2);
      if (_troopsOwnerType == TroopsOwnerType.Own)
      {
        // Example: for an own unit with full 120 and base 100 the text is "120 (100 + 20)"; with
        // no positive bonus only the base is shown.
        var bonus = Math.Round(fullPower - basePower, 2);
        return bonus > 0 ? String.Format("{0} ({1} + {2})", fullPower, basePower, bonus) : basePower.ToString(CultureInfo.InvariantCulture);
      }

      // Non-own units repeat the base value and mark the bonus as unknown.
      return String.Format("{0} ({1} + {2})", basePower, basePower, "??");
    }

    private string GetSpeedString(UserReadGuard user, SceneObjectType troopType)
    {
      var basePower = Math.Round(user.Troops.GetPureSpeed(troopType), 2);
      // For non-own units full is set equal to base, so any owner type other than Foreign shows
      // just the base value.
      var fullPower = _troopsOwnerType != TroopsOwnerType.Own ? basePower : Math.Round(_speed, 2);
      return String.Format("{0} {1}", GetParamterString(fullPower, basePower, false, true), Localizer.Instance.Localize("forms-unitInfo-speedKmHour"));
    }

    private string GetConsumptionString(UserReadGuard user, SceneObjectType troopType)
    {
      // Money is taken as an absolute value, so the consumption reads as a positive amount; the
      // base value is not rounded.
      var basePower = Math.Abs(user.Troops.GetPureConsumption(troopType).Money);
      var fullPower = Math.Round(Math.Abs(_consumption.Money), 2);
      // Consumption passes reverse, so a full cost below the base cost reads as a subtraction,
      // e.g. full 8 and base 10 give "8 (10 - 2)".
      return String.Format("{0} {1}", _troopsOwnerType != TroopsOwnerType.Own ? basePower.ToString(CultureInfo.InvariantCulture) : GetParamterString(fullPower, basePower, true), Localizer.Instance.Localize("forms-unitInfo-meatPerHour"));
    }

    /// <summary>
    /// Builds "full (base ± bonus)" text, or the base value alone when the bonus is within
    /// Double.Epsilon of zero.
    /// </summary>
    private string GetParamterString(double fullValue, double baseValue, bool reverse, bool useNegativeIfNeed = false)
    {
      if (_troopsOwnerType == TroopsOwnerType.Foreign)
      {
        // Foreign non-robot units show the base value with an unknown bonus; foreign robots show
        // only the full value.
        return !IsRobot.Value ? string.Format("{0} + ??", baseValue) : String.Format("{0}", fullValue);
      }
      // A minus sign is used when reverse is set, or when useNegativeIfNeed is set and full is
      // below base; e.g. full 90 and base 100 give "90 (100 - 10)".
      var format = !reverse && (!(fullValue < baseValue) || !useNegativeIfNeed) ? "{0} ({1} + {2})" : "{0} ({1} - {2})";
      double bonus = !reverse ? fullValue - baseValue : baseValue - fullValue;
      if (useNegativeIfNeed)
      {
        // With useNegativeIfNeed the sign is carried by the format, so the bonus itself is made
        // positive.
        bonus = Math.Abs(bonus);
      }
      return !(Math.Abs(bonus) <= Double.Epsilon) ? String.Format(format, fullValue, baseValue, Math.Round(bonus, 2)) : baseValue.ToString(CultureInfo.InvariantCulture);
    }
  }
}
