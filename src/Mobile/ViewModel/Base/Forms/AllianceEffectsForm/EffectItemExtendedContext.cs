/*
 * One selectable effect row on the alliance effects form. Set records the effect type, the already
 * applied count and the per-type maximum from static data; the form then calls Refresh with the
 * pending count and a shared can-add flag. The plus and minus handlers change the pending count by
 * one and report the new total through ItemChange, which makes the form recompute its limits and
 * call Refresh on every row again.
 */
using System;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Tactics;
using AllianceEffectsStaticData = Assets.Core.Model.Gameplay.Alliances.Tactics.AllianceEffectsStaticData;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceEffectsForm
{
  public class EffectItemExtendedContext : EffectItemBaseContext
  {
    /// <summary>
    /// Set by the form; receives the effect type id and the new pending count.
    /// </summary>
    public Action<long, int> ItemChange;
    private AllianceEffectsStaticData.AllianceTacticsEffectType _effectType;
    public long Id { get; private set; }
    public readonly StringProperty OwnValue = new StringProperty();
    public readonly BoolProperty CanDecrease = new BoolProperty();
    public readonly BoolProperty CanIncrease = new BoolProperty();
    public readonly BoolProperty IsPositiveValue = new BoolProperty();
    public readonly StringProperty MaxValue = new StringProperty();
    /// <summary>
    /// Cap on applied plus pending copies of this type: BuffsOfSameTypeTotal for buffs,
    /// DebuffsOfSameTypeTotal otherwise.
    /// </summary>
    private int _maxCount;
    private int _ownCount;
    public int AppliedCount { get; private set; }

    public override void Set(UserReadGuard user, State state)
    {
      base.Set(user, state);
      Id = state.EffectType.Id;
      if (state.EffectType == null)
        return;
      _effectType = state.EffectType;
      AppliedCount = state.Count;
      IsPositiveValue.Set(state.EffectType.ApplyingType == AllianceEffectsStaticData.AllianceEffectApplyingType.Buff);
      AllianceEffectsStaticData.AllianceTacticsStaticData tacticsData = StaticData.Current.AllianceData.TacticsData;
      _maxCount = _effectType.ApplyingType == AllianceEffectsStaticData.AllianceEffectApplyingType.Buff ? tacticsData.BuffsOfSameTypeTotal : tacticsData.DebuffsOfSameTypeTotal;
      // Example: Value 5 with a maximum of 3 shows the formatted value for 15.
      MaxValue.Set(GetStringValue(state.EffectType.Value * _maxCount, _effectType.BonusType));
    }

    public void Refresh(int ownCount, bool canAdd)
    {
      _ownCount = ownCount;
      CanDecrease.Set(ownCount > 0);
      // Example: maximum 3, 1 applied, 2 pending: 3 < 3 fails, so increasing is disabled even when
      // canAdd is true.
      CanIncrease.Set(canAdd && (ownCount + AppliedCount) < _maxCount);
      Power.Set(GetPowerString());
      OwnValue.Set(GetStringValue(ownCount * _effectType.Value, _effectType.BonusType));
      // Count becomes applied plus pending, the same amount the power string is based on.
      Count = _ownCount + AppliedCount;
    }

    private string GetPowerString()
    {
      // Shows "--" when applied plus pending is zero, and otherwise the formatted total bonus.
      int power = _effectType.Value * (_ownCount + AppliedCount);
      if (power != 0)
        return GetStringValue(power, _effectType.BonusType);
      return "--";
    }

    private void ChangeValue(int offset)
    {
      if (ItemChange != null)
        ItemChange(_effectType.Id, _ownCount = _ownCount + offset);
    }

    public void OnIncreaseClick()
    {
      if (!CanIncrease)
        return;
      ChangeValue(1);
    }

    public void OnDecreaseClick()
    {
      if (!CanDecrease)
        return;
      ChangeValue(-1);
    }
  }
}
