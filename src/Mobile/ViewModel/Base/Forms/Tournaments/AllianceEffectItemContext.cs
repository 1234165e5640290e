/*
 * Turns an alliance tactics effect type into display text: its name, a signed value scaled by the
 * stacking total for its kind, and its applying type as an integer id. A null effect type leaves
 * all three properties unchanged.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Alliances.Tactics;
using AllianceEffectsStaticData = Assets.Core.Model.Gameplay.Alliances.Tactics.AllianceEffectsStaticData;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using System;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
	public class AllianceEffectItemContext : SimpleContext, ISettableContext<AllianceEffectsStaticData.AllianceTacticsEffectType>
	{
		public readonly StringProperty Name = new StringProperty();

		public readonly StringProperty Value = new StringProperty();

		public readonly IntProperty ApplyingTypeId = new IntProperty();

		public void Set(AllianceEffectsStaticData.AllianceTacticsEffectType effectType)
		{
			if (effectType != null)
			{
				AllianceEffectsStaticData.AllianceTacticsStaticData tacticsData = StaticData.Current.AllianceData.TacticsData;
				// Any applying type other than Buff takes the debuff stacking total.
				int sameTypeTotal = (effectType.ApplyingType != AllianceEffectsStaticData.AllianceEffectApplyingType.Buff) ? tacticsData.DebuffsOfSameTypeTotal : tacticsData.BuffsOfSameTypeTotal;
				// The sign is dropped here and shown by the format key instead, e.g. value -5 with
				// a total of 3 gives 15.
				int absoluteValue = Math.Abs(effectType.Value * sameTypeTotal);
				// Only Debuff gets the minus format; Buff and every other applying type get the
				// plus format.
				string formatKey = (effectType.ApplyingType != AllianceEffectsStaticData.AllianceEffectApplyingType.Debuff) ? "forms-global-variableWithPlus" : "forms-global-variableWithMinus";
				string formattedValue = Localizer.Instance.Localize(formatKey, absoluteValue);
				Name.Set(effectType.Name);
				// Only the ExtraDailyRobberies bonus type skips the percentage wrapper; all others
				// get the formatted value wrapped as a percentage.
				Value.Set((effectType.BonusType != AllianceEffectsStaticData.AllianceEffectBonusType.ExtraDailyRobberies) ? Localizer.Instance.Localize("forms-global-variableWithPercentage", formattedValue) : formattedValue);
				ApplyingTypeId.Set((int)effectType.ApplyingType);
			}
		}
	}
}
