/*
 * Totals a user's troop counts into per-group power figures for alliance stats. Each known troop
 * type with battle parameters is sorted by kind. Attacking troops add count × attack, defensive
 * troops add count × average defence, and recon troops add a fixed power per unit. Group ids are
 * folded onto the four ids 0, 4, 2 and 6 before they are added.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;

namespace Assets.Core.Model.Gameplay.Troops
{
	public class TroopsPowerBuilder
	{
		public static AllianceUserTroopsStats CalcTroopsPowerByGroup(Troops troops)
		{
			// The three main tables start with zeroed entries for every group id, so callers see
			// all groups even with no troops. The attacking-intelligence table is only created on
			// first use.
			var result = new AllianceUserTroopsStats
			{
				AttackPowerByGroup = NewPowerStatsByGroups(),
				DefensivePowerByGroup = NewPowerStatsByGroups(),
				IntelligencePowerByGroup = NewPowerStatsByGroups()
			};

			if (troops.CountByType == null || troops.CountByType.Count == 0)
			{
				return result;
			}

			foreach (var item in troops.CountByType)
			{
				var type = item.Key;
				var count = item.Value;

				// Types with no static entry, no troop info or no battle parameters in the first
				// level entry are skipped without error.
				var sot = GetSot(type);
				if (sot == null)
					continue;

				var groupId = GetGroupId(sot);

				var battleParams = GetBattleParameters(sot);

				if (sot.TroopsInfo.KindId == TroopsKindId.Attacking)
				{
					var attackPower = battleParams.Attack;
					AddTroopsGroupPower(
						result, TroopsKindId.Attacking, groupId, count, count * attackPower);

				}
				else if (sot.TroopsInfo.KindId == TroopsKindId.Defensive)
				{
					var defencePower = battleParams.GetAverageDefence();
					AddTroopsGroupPower(result, TroopsKindId.Defensive, groupId, count, count * defencePower);

				}
				else if (sot.TroopsInfo.KindId == TroopsKindId.Recon)
				{
					// All recon troops go to group 6. The IncubatorUnit3 line, including its
					// variants mapped through ToRegular, is filed under attacking intelligence
					// rather than plain intelligence.
					var isAttackingIntelligence =
						((TroopsTypeId)type).ToRegular() == TroopsTypeId.IncubatorUnit3;

					AddTroopsGroupPower(result, TroopsKindId.Recon,
						6, count, GetReconPower((TroopsTypeId)type, count), isAttackingIntelligence);
				}
			}

			return result;
		}

		private static SceneObjectType GetSot(int sotId)
		{
			var sot = StaticData.GetObjectType(sotId);

			if (sot == null)
				return null;

			if (sot.TroopsInfo == null)
				return null;

			if (sot.TroopsInfo.LevelInfos == null ||
			    sot.TroopsInfo.LevelInfos.Length == 0 ||
			    sot.TroopsInfo.LevelInfos[0] == null ||
			    sot.TroopsInfo.LevelInfos[0].BattleParameters == null)
				return null;

			return sot;
		}

		/// <summary>
		/// Maps each second-tier group onto its base id (for example, Armoured2 becomes 4) and
		/// casts every other group to its number unchanged.
		/// </summary>
		private static int GetGroupId(SceneObjectType sot)
		{
			const int infantryNewGroupId = 0;
			const int armouredNewGroupId = 4;
			const int artilleryNewGroupId = 2;
			const int aviaNewGroupId = 6;

			switch (sot.TroopsInfo.GroupId)
			{
				case TroopsGroupId.Infantry2:
					return infantryNewGroupId;

				case TroopsGroupId.Armoured2:
					return armouredNewGroupId;

				case TroopsGroupId.Artillery2:
					return artilleryNewGroupId;

				case TroopsGroupId.Aerospace2:
					return aviaNewGroupId;
			}

			return (int)sot.TroopsInfo.GroupId;
		}

		private static BattleParameters GetBattleParameters(SceneObjectType sot)
		{
			var levelInfo = sot.TroopsInfo.GetLevelInfo(1);
			var battleParams = levelInfo.BattleParameters;
			return battleParams;
		}

		/// <summary>
		/// Chooses the table by kind and creates it if it is null, so stats built elsewhere can be
		/// passed in. Kinds other than the three handled ones throw ArgumentException.
		/// </summary>
		public static void AddTroopsGroupPower(
			AllianceUserTroopsStats stats,
			TroopsKindId kind,
			int groupId, long count, double power, bool attackingIntelligence = false)
		{
			Dictionary<int, TroopsStats> troopsPowerByGroup;
			if (kind == TroopsKindId.Attacking)
				troopsPowerByGroup = stats.AttackPowerByGroup ??
				                     (stats.AttackPowerByGroup = new Dictionary<int, TroopsStats>());
			else if (kind == TroopsKindId.Defensive)
				troopsPowerByGroup = stats.DefensivePowerByGroup ??
				                     (stats.DefensivePowerByGroup = new Dictionary<int, TroopsStats>());
			else if (kind == TroopsKindId.Recon)
			{
				if (attackingIntelligence)
					troopsPowerByGroup = stats.AttackingIntelligencePowerByGroup ?? (stats.AttackingIntelligencePowerByGroup = new Dictionary<int, TroopsStats>());
				else
					troopsPowerByGroup = stats.IntelligencePowerByGroup ?? (stats.IntelligencePowerByGroup = new Dictionary<int, TroopsStats>());
			}
			else
				throw new ArgumentException(string.Format("Unknow troops kind {0}", kind));

			// Adds a new entry for an unseen group or adds to the existing one in place.
			if (!troopsPowerByGroup.ContainsKey(groupId))
			{
				troopsPowerByGroup.Add(groupId, new TroopsStats { Count = count, Power = power });
			}
			else
			{
				troopsPowerByGroup[groupId].Count += count;
				troopsPowerByGroup[groupId].Power += power;
			}
		}

		/// <summary>
		/// Uses a fixed per-unit value for each recon line, and mutant variants are scaled by
		/// MutantPowerKoeff. Example: 10 AirUnit1 give 30×10 = 300. Any other type gives 0.
		/// </summary>
		public static double GetReconPower(TroopsTypeId troopsTypeId, long count)
		{
			var power = 0d;

			if (troopsTypeId.ToRegular() == TroopsTypeId.AirUnit1)
			{
				power = 30 * count * (troopsTypeId != TroopsTypeId.AirUnit1Mutant ?
					1 : StaticData.Current.MutantPowerKoeff);
			}
			else if (troopsTypeId.ToRegular() == TroopsTypeId.IncubatorUnit3)
			{
				power = 30 * count * (troopsTypeId != TroopsTypeId.IncubatorUnit3Mutant ?
					1 : StaticData.Current.MutantPowerKoeff);
			}
			else if (troopsTypeId.ToRegular() == TroopsTypeId.IncubatorUnit1)
			{
				power = 43 * count * (troopsTypeId != TroopsTypeId.IncubatorUnit1Mutant ?
					1 : StaticData.Current.MutantPowerKoeff);
			}
			else if (troopsTypeId == TroopsTypeId.StrategyUnit1)
			{
				power = 80 * count;
			}

			return power;
		}

		private static Dictionary<int, TroopsStats> NewPowerStatsByGroups()
		{
			var rez = new Dictionary<int, TroopsStats>();
			rez.Add(0, new TroopsStats());
			rez.Add(4, new TroopsStats());
			rez.Add(2, new TroopsStats());
			rez.Add(6, new TroopsStats());
			return rez;
		}
	}
}
