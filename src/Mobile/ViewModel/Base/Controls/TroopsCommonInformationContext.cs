/*
 * Totals the current user's own units into display strings for unit count, attack, defence and
 * intelligence. Set calls SetAttackDefence, which writes Count itself and hands the three sums
 * back through out parameters for formatting.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Controls
{
	public class TroopsCommonInformationContext: SimpleContext
	{
		public readonly StringProperty Count = new StringProperty();
		public readonly StringProperty Attack = new StringProperty();
		public readonly StringProperty Defence = new StringProperty();
		public readonly StringProperty Intelligence = new StringProperty();

		public void Set(UserReadGuard user, IEnumerable<Unit> units)
		{
			long attack, def, intel;
			SetAttackDefence(user, units, out attack, out def, out intel);

			// A zero total is shown as an empty string rather than a formatted zero; the same
			// applies to defence and intelligence.
			Attack.Set(attack != 0 ? FormatHelper.FormatNumber(attack, 1000) : string.Empty);
			Defence.Set(def != 0 ? FormatHelper.FormatNumber(def, 1000) : string.Empty);
			Intelligence.Set(intel != 0 ? FormatHelper.FormatNumber(intel, 1000) : string.Empty);
		}

		private void SetAttackDefence(UserReadGuard user, IEnumerable<Unit> units, out long attack, out long defence, out long intelligence)
		{
			long counter = 0;
			defence = 0;
			attack = 0;
			intelligence = 0;

			// Units owned by other users are skipped, so they add nothing to the sums or to the
			// count.
			var selfUnits = units.Where(x => x.OwnerUserId == user.Id);
			foreach (var unit in selfUnits)
			{
				foreach (var item in unit.TroopsPayload.Troops.CountByType)
				{
					var objType = StaticData.GetObjectType(item.Key);

					// Every troop type adds to defence, non-recon types add to attack, and only
					// recon types add to intelligence.
					if (objType.TroopsInfo.KindId != TroopsKindId.Recon)
						attack += (long)(item.Value * user.Troops.GetAttackPower(objType));

					defence += (long)(item.Value * user.Troops.GetAverageDefenderPower(objType));

					if (objType.TroopsInfo.KindId == TroopsKindId.Recon)
						intelligence += (long) (item.Value * user.Troops.GetReconPower(objType));

					// Types without support parameters get no strategy bonus.
					if (objType.TroopsInfo.SupportParameters == null)
						continue;

					var supportGroup = objType.TroopsInfo.SupportParameters.GetSupportedGroup(objType.TroopsInfo.KindId);
					var troopsSupport = unit.TroopsPayload.Troops.CountByType.Where(kvp => supportGroup.Contains(kvp.Key)).ToDictionary(v => v.Key, v => v.Value);
					var strategyBonus = user.Troops.GetStrategyCurrentBonus(objType, troopsSupport);
					var maxStrategyBonus = user.Troops.GetStrategyMaxBonus(objType, item.Value);
					// The bonus from supporting troops in the same unit is capped by a maximum
					// that depends on this type's count; for example, a current bonus of 120 with
					// a maximum of 100 adds 100.
					var min = System.Math.Min(strategyBonus, maxStrategyBonus);
					// The capped bonus goes only to the stat matching the type's kind; any other
					// kind gets no bonus.
					switch (objType.TroopsInfo.KindId)
					{
						case TroopsKindId.Attacking:
							attack += (long)min;
							break;
						case TroopsKindId.Defensive:
							defence += (long)min;
							break;
						case TroopsKindId.Recon:
							intelligence += (long)min;
							break;
					}
				}
				// Counts units, not individual troops.
				++counter;
			}

			Count.Set(counter);
		}
	}
}
