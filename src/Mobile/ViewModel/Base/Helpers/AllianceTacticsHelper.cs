using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Tactics;
using Assets.Core.Model.Gameplay.Alliances.Tactics.AllianceEffectsStaticData;
using Assets.Core.Model.Gameplay.Static;
using Assets.Mobile.ViewModel.Base.Forms.AllianceEffectsForm;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
	/// <summary>
	/// Active alliance tactics effects as the effect screens show them: one row an effect type with
	/// the number of its active effects. Types missing from static data are left out.
	/// </summary>
	public static class AllianceTacticsHelper
	{
		/// <summary>
		/// The end of the effect that ends first; null without effects.
		/// </summary>
		public static DateTime? GetTime(List<AllianceTacticsEffect> effects)
		{
			DateTime? time = null;
			if (effects == null)
				return null;

			foreach (var effect in effects)
			{
				if (time == null || effect.ToTime < time.Value)
					time = effect.ToTime;
			}

			return time;
		}

		/// <summary>
		/// Splits the effects into buff and debuff rows. Only the first row of each list shows its
		/// line.
		/// </summary>
		public static void FillEffectsLists(List<AllianceTacticsEffect> effects, out List<EffectItemBaseContext.State> buffs, out List<EffectItemBaseContext.State> debuffs)
		{
			buffs = new List<EffectItemBaseContext.State>();
			debuffs = new List<EffectItemBaseContext.State>();
			if (effects == null)
				return;

			foreach (var pair in CountByType(effects))
			{
				var list = pair.Key.ApplyingType == AllianceEffectApplyingType.Buff ? buffs : debuffs;
				list.Add(new EffectItemBaseContext.State
				{
					EffectType = pair.Key,
					Count = pair.Value,
					ShowLine = list.Count == 0
				});
			}
		}

		/// <summary>
		/// Every effect type of static data with the number of its active effects on the alliance;
		/// null when static data holds no effect types.
		/// </summary>
		public static Dictionary<AllianceTacticsEffectType, int> GetAllEffectsWithCount(UserReadGuard user, long allianceId)
		{
			var effectTypes = StaticData.Current.AllianceData.TacticsData.AllianceEffectTypes;
			if (effectTypes == null || effectTypes.Count == 0)
				return null;

			var active = CountByType(user.Alliance.Tactics.GetActiveEffects(allianceId) ?? new List<AllianceTacticsEffect>());
			var result = new Dictionary<AllianceTacticsEffectType, int>();
			foreach (var effectType in effectTypes)
			{
				int count;
				active.TryGetValue(effectType, out count);
				result[effectType] = count;
			}

			return result;
		}

		private static Dictionary<AllianceTacticsEffectType, int> CountByType(List<AllianceTacticsEffect> effects)
		{
			var result = new Dictionary<AllianceTacticsEffectType, int>();
			foreach (var effect in effects)
			{
				var effectType = effect == null ? null : StaticData.Current.AllianceData.TacticsData.GetEffectType(effect.TypeId);
				if (effectType == null)
					continue;

				int count;
				result.TryGetValue(effectType, out count);
				result[effectType] = count + 1;
			}

			return result;
		}
	}
}
