/*
 * Base row for one alliance tactics effect: Set shows the effect type's name and the divider flag
 * from State, and GetStringValue formats bonus values. EffectItemExtendedContext builds on it with
 * counts and plus/minus handling.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Tactics;
using AllianceEffectsStaticData = Assets.Core.Model.Gameplay.Alliances.Tactics.AllianceEffectsStaticData;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceEffectsForm
{
  public class EffectItemBaseContext : SimpleContext, ISettableContext2<EffectItemBaseContext.State>
  {
    /// <summary>
    /// Base Set leaves this untouched; subclasses keep it as the current total for the effect.
    /// </summary>
    public int Count { get; protected set; }
    public readonly StringProperty Power = new StringProperty();
    public readonly BoolProperty ShowLine = new BoolProperty();
    public readonly StringProperty Description = new StringProperty();

    public virtual void Set(UserReadGuard user, State state)
    {
      Description.Set(state.EffectType.Name);
      ShowLine.Set(state.ShowLine);
    }

    /// <summary>
    /// Extra daily robberies are shown as a plain number; every other bonus type goes through the
    /// localized percentage template.
    /// </summary>
    protected string GetStringValue(int value, AllianceEffectsStaticData.AllianceEffectBonusType type)
    {
      return type == AllianceEffectsStaticData.AllianceEffectBonusType.ExtraDailyRobberies
        ? value.ToString()
        : Localizer.Instance.Localize("forms-global-variableWithPercentage", value);
    }

    /// <summary>
    /// Input built by the form for each effect type: Count is the number already applied, ShowLine
    /// marks the first row.
    /// </summary>
    public class State
    {
      public AllianceEffectsStaticData.AllianceTacticsEffectType EffectType;
      public int Count;
      public bool ShowLine;
    }
  }
}
