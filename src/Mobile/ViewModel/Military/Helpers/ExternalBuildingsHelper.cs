/*
 * Static helpers turn external building model and static data into values for the UI, and one
 * instance method gives the lowest user level that may be attacked. Slot counts come from the
 * user's buildings or from configured unlock levels. A building's status comes from an ordered
 * chain of checks, and factory progress is the share of construction time already elapsed. Level
 * bonuses are flattened into a LevelParams record. Most methods read the user through a passed
 * UserReadGuard, but GetLevelParams opens its own read when it needs trophy data.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings.BonusFactories;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Mobile.ViewModel.Base.Forms.CommandCenter.TroopsInSector;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.Mobile.ViewModel.Base.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using static Assets.Core.Model.AppModel;
using Assets.Core.Model.Gameplay.ExternalSlots;
using Assets.Core.Model.Gameplay.Units;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Core.ViewModel.Common.Misc;
using DateFormatModes = Assets.Core.ViewModel.Common.Misc.DateFormatModes;
using TroopsHelpers = Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Military.Helpers
{
	public class ExternalBuildingsHelper : IExternalBuildingHelper
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Each key is an upper bound of user level, and its value is the gap subtracted from the
		/// user's level. The first key only sets the level up to which the minimum is 0.
		/// </summary>
		public static readonly Dictionary<int, int> LevelDiff = new Dictionary<int, int>
		{
			{19, 0}, {35, 10}, {36, 11}, {37, 12}, {38, 13}, {39, 14}, {55, 15}, {56, 16}, {57, 17}, {58, 18}, {59, 19}, {60, 20}
		};

		public int GetMinAtackableUserLevel(int curUserLevel)
		{
			// Минимальный разрешимый уровень для атаки табличный, в общем случае -10.
			if (curUserLevel <= LevelDiff.First().Key) return 0;
			// Keys are scanned in their listed ascending order, and the first bound at or above
			// the level wins. Examples: 30 hits 35 and gives 20; 45 hits 55 and gives 30; 70
			// passes every bound and uses the last gap, giving 50.
			foreach (var maxLevel in LevelDiff.Keys)
			{
				if (curUserLevel <= maxLevel)
					return curUserLevel - LevelDiff[maxLevel];
			}

			return curUserLevel - LevelDiff.Last().Value;
		}

		public static int GetSlotsCount(UserReadGuard user)
		{
			if (user.ExternalBuildings == null) return 0;
			var result = user.ExternalBuildings.GetAllSlots();
			// A null building set and a null slot list both count as zero.
			return result?.Count ?? 0;
		}

		public static int GetAvailableSlotsCount(UserReadGuard user)
		{
			var result = 0;
			var UnlockLevels = Settings.Features.ExternalSlots.SlotUnlockLevels;
			if (UnlockLevels == null) return result;
			// Every entry is checked, so the result is one past the highest index whose unlock
			// level is met, even if an earlier entry is not. Example: [5, 10, 20] at level 12
			// gives 2.
			for (int curSlot = 0; curSlot < UnlockLevels.Length; curSlot++)
			{
				if (user.Experience.Level >= UnlockLevels[curSlot])
				{
					result = curSlot + 1;
				}
			}
			return result;
		}

		public struct StatusData
		{
			/// <summary>
			/// Holds a BuildingStatus value cast to int.
			/// </summary>
			public int Status;
			/// <summary>
			/// Set only for the states that involve a running construction timer or a deployment.
			/// </summary>
			public bool IsNeedSubscribe;
		}


		/// <summary>
		/// Checks run in order and the first match wins, so a broken building that is deploying
		/// reports Broken or Repairing, never Deploying. IsNeedSubscribe is true only for Deploying,
		/// Upgrading, Building and Repairing.
		/// </summary>
		public static StatusData UpdateStatus(ExternalBuilding building)
		{
			// Здание не построено и не строится.
			if (building.ConstructionInfo.Level == 0 &&
				building.ConstructionInfo.ConstructionFinishTime == null &&
				building.ConstructionLeftTime == null)
				return new StatusData() { Status = (int)BuildingStatus.None, IsNeedSubscribe = false };

			// Стройка нового здания.
			if (building.ConstructionInfo.Level == 0 &&
				building.ConstructionInfo.ConstructionFinishTime != null)
				return new StatusData() { Status = (int)BuildingStatus.Building, IsNeedSubscribe = true };

			// Слот не выбран.
			if (building.SlotId == null)
				return new StatusData() { Status = (int)BuildingStatus.InStorage, IsNeedSubscribe = false };

			// Сломанные ворота без ремонта.
			if (building.IsBroken &&
				building.ConstructionInfo.ConstructionFinishTime == null)
				return new StatusData() { Status = (int)BuildingStatus.Broken, IsNeedSubscribe = false };

			// Сломанные ворота с ремонтом.
			if (building.IsBroken)
				return new StatusData() { Status = (int)BuildingStatus.Repairing, IsNeedSubscribe = true };

			// Здание выдвигается.
			if (building.IsDeploying)
				return new StatusData() { Status = (int)BuildingStatus.Deploying, IsNeedSubscribe = true };

			// Ремонтируемое здание, завод не работает
			if (building.ConstructionLeftTime != null)
				return new StatusData() { Status = (int)BuildingStatus.Pending, IsNeedSubscribe = false };

			// Обновление внешнего устройства.
			if (building.ConstructionInfo.ConstructionFinishTime != null)
				return new StatusData() { Status = (int)BuildingStatus.Upgrading, IsNeedSubscribe = true };

			// Установленное внешнее устройство.
			return new StatusData() { Status = (int)BuildingStatus.Deployed, IsNeedSubscribe = false };
		}

		public static bool IsFactoryInProgress(ExternalBuilding building)
		{
			// Either factory kind counts as running once its start time is set; no finish time is
			// checked.
			if (building.IsScrewsFactory &&
				building.ScrewsFactory.ConstructionInfo.StartTime != null)
				return true;

			if (building.IsUserPrizeFactory &&
				building.UserPrizeFactory.ConstructionInfo.StartTime != null)
				return true;

			return false;
		}

		public static int? UserPrizeFactoryProgress(UserReadGuard user, ExternalBuilding building)
		{
			if (!building.IsUserPrizeFactory) return null;
			var info = building.UserPrizeFactory.ConstructionInfo;
			// Returns null when the building is not a prize factory or either time is missing, and
			// 100 once the finish time has passed.
			if (info.FinishTime == null || info.StartTime == null) return null;
			var cur = user.Normalization.Time;
			if (cur >= info.FinishTime.Value) return 100;
			var dc = (info.FinishTime.Value - cur).TotalSeconds;
			var dt = (info.FinishTime.Value - info.StartTime.Value).TotalSeconds;
			// Example: a 100 second run with 75 seconds left gives 100 * (1 - 0.75) = 25, and the
			// cast truncates the fraction.
			return (int)(100 * (1 - dc / dt));
		}

		public static BlackMarketItem GetUserPrizeItem(ExternalBuilding building)
		{
			if (!building.IsUserPrizeFactory) return null;
			var static_build = StaticData.Current.ExternalSlotsData.GetExternalBuildingType(building.TypeId);
			// LevelInfos is indexed by level minus one, so the building must be at level 1 or
			// above.
			var level_info = static_build.LevelInfos[building.ConstructionInfo.Level - 1];
			var bonus = level_info.PrizeBonus;
			var items = bonus.Prize.BlackMarketItems;
			if (items == null) return null;
			// Only the first black market item key of the prize is used.
			var item_id = items.Keys.FirstOrDefault();
			return StaticData.Current.BlackMarketData.GetType(item_id);
		}

		public static IEnumerable<TroopInSectorItemContext.Params> GetTroopsInExternalBuilding(UserReadGuard user, int slotId, bool ownTroops = false)
		{
			// Sorting and filtering are deferred LINQ steps, so they run when the returned
			// sequence is enumerated.
			var units = user.ExternalBuildings.GetUnitsOnSlot(slotId).OrderBy(unit => unit.UnitId);
			var currentUnits = ownTroops ? units.Where(unit => unit.OwnerUserId == user.Id) : units.Where((unit => unit.OwnerUserId != user.Id));
			// The index counts only the filtered units, so only the first foreign unit is flagged
			// as first in the list. Own units become single items without a title, and foreign
			// units form a titled group.
			return currentUnits.Select((unit, i) => new TroopInSectorItemContext.Params()
			{
				IsFirstInList = !ownTroops && i == 0,
				IsLastInList = false,
				Filter = TroopsHelpers.TroopsFilterCategories.AllyUnitInExternalBuilding,
				ItemUsageType = ownTroops ? TroopInSectorItemContext.UsageType.Single : TroopInSectorItemContext.UsageType.Group,
				CurrnentUnit = unit,
				IsNeedTitle = !ownTroops,
				TroopsParameters = new TroopInSectorItemContext.GeneralTroopsParameters()
				{
					Owner = ownTroops ? TroopsOwnerType.Own : TroopsOwnerType.Foreign,
					Troops = unit.TroopsPayload.Troops.CountByType
				}
			});
		}

		public struct LevelParams
		{
			public ExternalBuildingBonusType BonusType;
			public string Value;
			public string SecondValue;
			public int ResourceTypeId;
			public Parameters TrophyParams;
		}

		/// <summary>
		/// Checks run in order, and each later match overwrites BonusType, so a level with several
		/// bonus kinds reports the last one found. Only the item prize branch returns early.
		/// </summary>
		public static LevelParams GetLevelParams(ExternalBuildingLevelInfo info)
		{
			var result = new LevelParams();

			if (info.TroopsBonus != null)
			{
				// Of speed, attack and defence, the last non-null one decides the type.
				if (info.TroopsBonus.SpeedBonus != null)
					result.BonusType = ExternalBuildingBonusType.TroopsSpeed;
				if (info.TroopsBonus.AttackBonus != null)
					result.BonusType = ExternalBuildingBonusType.TroopsAttack;
				if (info.TroopsBonus.DefenceBonus != null)
					result.BonusType = ExternalBuildingBonusType.TroopsDefence;
			}

			if (info.RobotInfo != null)
			{
				result.Value = $"+{info.RobotInfo.DefensiveBonus}";
				result.BonusType = ExternalBuildingBonusType.Robot;
			}

      if (info.PrizeBonus != null)
			{
					var bonus = info.PrizeBonus;
					// A prize without screws is shown as its first trophy plus the construction
					// time. A screws prize is shown as daily runs plus capacity.
					if (bonus.Prize.ExternalBuildingScrews == null)
					{
						Parameters parameters;
						using (var user = AppModel.ReadUserOrUseCurrent())
						{
							parameters = TrophiesHelper.GetTrophyItemContexts(user, bonus.Prize).FirstOrDefault();
						}
						// With no trophy, the error is logged and the result is returned with only
						// the earlier bonus data filled in.
						if (parameters == null) 
						{
							Log.Error("No Prize in level info!");
							return result;
						}
						result.TrophyParams = parameters;
						result.Value = parameters.StringValue;
						result.SecondValue = FormatHelper.GetDateTimeString(TimeSpan.FromMinutes(bonus.ConstructionMinutes), DateFormatModes.Short);
						result.BonusType = ExternalBuildingBonusType.Items;
						return result;
					}
					else
					{
						if (bonus.CountLimit == null)
						{
							Log.Error("Prize bonus has no capacity value.");
							return result;
						}
						// Runs per day, from 1440 minutes in a day. Example: 480 minutes gives 3,
						// and Math.Round's default rounding turns 2.5 from 576 minutes into 2.
						result.Value = Math.Round(1440d / bonus.ConstructionMinutes).ToString(CultureInfo.InvariantCulture);
						result.SecondValue = bonus.CountLimit.Value.ToString();
						result.BonusType = ExternalBuildingBonusType.Screws;
					}
			}

			// This is not reached after an item prize, but it can overwrite a screws or robot
			// result.
			if (info.Resources != null)
			{
				result.ResourceTypeId = (int)info.Resources.GetResourceTypeId();
				result.Value = info.Resources.Capacity().ToString(CultureInfo.InvariantCulture);
				result.BonusType = ExternalBuildingBonusType.Resource;
			}

			return result;
		}
	}
}
