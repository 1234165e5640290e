/*
 * Turns one level of a building type's level info into a list of display bonus entries and sorts
 * them by bonus type. The constructor looks up the level info for the requested level. It then
 * runs GetBonusList, which checks each field in a fixed order and yields one entry per field that
 * is set. Some entries depend on the building's type id and on app feature settings. After
 * construction, callers can append zero-value entries, hide extra bonuses that belong to other
 * levels, look up types, and compare two instances entry by entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.ViewModel.Common.Misc;
using DateFormatModes = Assets.Core.ViewModel.Common.Misc.DateFormatModes;

namespace Assets.Core.Model.Gameplay.BuildingBonuses
{
	/// <summary>
	/// Holds the bonus entries of one building at one level, plus flags relating that level to the
	/// scene object's current and maximum level.
	/// </summary>
	public class BuildingBonuses
	{
		/// <summary>
		/// Used both as the scale factor for mining acceleration and as the upper bound (100) in
		/// the free resurrection check.
		/// </summary>
		private const int Percentage = 100;
		/// <summary>
		/// A building of this type gets a consumption entry even when its consumption percent is
		/// zero.
		/// </summary>
		private const int CrystalLaboratoryId = 107;
		/// <summary>
		/// Only this type gets a ScrewsStorage entry, read from the external slots settings by
		/// level.
		/// </summary>
		private const int CommandCenterId = 110;
		/// <summary>
		/// Maps to the Infantry group, and is the only type whose queue limit entry carries two
		/// values.
		/// </summary>
		private const int AllianceCenterId = 112;
		private const int MotorPoolId = 114;
		private const int CasematesId = 116;
		private const int AirportBigId = 118;

		/// <summary>
		/// If sotId appears in any of these groups, attack and defence bonuses are emitted as
		/// separate entries instead of one combined entry.
		/// </summary>
		private static readonly int[][] DefBuildingTypes = new int[][]
		{
			BuildingTypeId.BuildingIdsGates,
			BuildingTypeId.BuildingIdsTurrets,
			BuildingTypeId.BuildingIdsMissileTurrets,
			BuildingTypeId.BuildingIdsWalls
		};

		/// <summary>
		/// Starts empty so that an early return from the constructor leaves an empty list rather
		/// than null; a successful constructor replaces it with the sorted list.
		/// </summary>
		public readonly List<SingleBuildingBonus> BonusesList = new List<SingleBuildingBonus>();

		/// <summary>
		/// Stays 0, and the three flags below stay false, when the constructor returns early.
		/// </summary>
		public readonly int Level;

		public readonly bool IsCurrentLevel;

		public readonly bool IsMaxLevel;

		public readonly bool IsBuilt;

		/// <summary>
		/// True as soon as any entry exists, including zero-value or hidden ones.
		/// </summary>
		public bool HasBonus
		{
			get { return !BonusesList.IsNullOrEmpty(); }
		}

		/// <summary>
		/// True when there are no entries, or when every entry either has no bonus or is empty.
		/// </summary>
		public bool IsEmpty
		{
			get { return BonusesList.IsNullOrEmpty() || BonusesList.All(b => !b.HasBonus || b.IsEmpty); }
		}

		/// <summary>
		/// Only entries not marked hidden count, so MarkExtraBonusAsHidden can turn this to false.
		/// </summary>
		public bool HasExtraBonus
		{
			get { return HasBonus && BonusesList.Any(b => b.IsExtraBonus && !b.IsHidden); }
		}

		public BuildingBonuses(SceneObject so, int level)
		{
			if (so == null || so.Type == null || so.Type.BuildingInfo == null) {
				return;
			}
			var sb = so.Type;
			// Reads the info for the requested level, which need not be the object's current
			// level.
			var levelInfo = so.Type.BuildingInfo.GetLevelInfo<BuildingLevelInfo>(level);
			if (levelInfo == null) {
				return;
			}
			Level = level;
			IsCurrentLevel = so.Level == level;
			IsMaxLevel = so.MaxLevel == level;
			IsBuilt = so.IsBuilt;

			// GetBonusList is lazy; nothing is computed until ToList below enumerates it.
			IEnumerable<SingleBuildingBonus> bonusList = GetBonusList(levelInfo, sb.Id, level);

			// OrderBy is stable, so several entries of the same type, such as per-resource
			// consumption entries, keep their yield order.
			BonusesList = bonusList.OrderBy(b => b.BonusType).ToList();
		}

		public bool HasBonusType(SingleBuildingBonus.BuildingBonusType bonusType)
		{
			return HasBonus && BonusesList.Any(b => b.IsTypeOf(bonusType));
		}

		/// <summary>
		/// An overload, not an override of object.Equals; equality is positional over the sorted
		/// lists.
		/// </summary>
		public bool Equals(BuildingBonuses bonuses)
		{
			return bonuses != null && CompareBonusesLists(bonuses.BonusesList);
		}

		/// <summary>
		/// Returns false only for null or empty input; otherwise returns true even if nothing was
		/// added. New entries are appended at the end, so the list is no longer ordered by type
		/// afterwards.
		/// </summary>
		public bool TryAddZeroBonuses(List<int> bonusTypes, int sotId)
		{
			if (bonusTypes.IsNullOrEmpty()) {
				return false;
			}

			foreach (int i in bonusTypes) {
				var bonusType = (SingleBuildingBonus.BuildingBonusType)i;
				// A type that already has an entry is left alone, so an existing real value is
				// never overwritten by a zero one.
				if (HasBonusType(bonusType)) {
					continue;
				}
				SingleBuildingBonus bonus = SingleBuildingBonus.GetEmptyBuildingBonus(bonusType, sotId);
				if (bonus == null) {
					continue;
				}
				BonusesList.Add(bonus);
			}

			return true;
		}

		public SingleBuildingBonus.BuildingBonusType? GetFirstResourceBonusType()
		{
			if (!HasBonus) {
				return null;
			}

			// Takes the first match in list order, which after construction is the lowest bonus
			// type that is either a resource or a resource storage type.
			SingleBuildingBonus bonus = BonusesList.FirstOrDefault(b => b.IsResourcesType || b.IsResourcesStorageType);

			return bonus != null ? bonus.BonusType : (SingleBuildingBonus.BuildingBonusType?)null;
		}

		/// <summary>
		/// The dictionary maps an int bonus type to the only level at which that bonus stays
		/// visible. Example: with key 7 mapped to 5, an entry of type 7 is hidden at Level 3 and
		/// stays visible at Level 5. Entries whose type is not a key are untouched, and nothing is
		/// ever unhidden.
		/// </summary>
		public void MarkExtraBonusAsHidden(Dictionary<int, int> extraBonusesBylevel)
		{
			int buildingLevel = Level;
			if (!HasBonus) {
				return;
			}

			for (int i = 0; i < BonusesList.Count; i++) {
				SingleBuildingBonus bonus = BonusesList[i];
				if (!extraBonusesBylevel.ContainsKey((int)bonus.BonusType) || buildingLevel == extraBonusesBylevel[(int)bonus.BonusType]) {
					continue;
				}
				bonus.IsHidden = true;
			}
		}

		private bool CompareBonusesLists(List<SingleBuildingBonus> bonusesListToCompare)
		{
			bool currentListIsEmpty = BonusesList.IsNullOrEmpty();
			bool secondListIsEmpty = bonusesListToCompare.IsNullOrEmpty();

			// One list empty and the other not gives false.
			if (currentListIsEmpty != secondListIsEmpty) {
				return false;
			}

			// Two empty lists also compare as unequal, as do lists of different length.
			if (currentListIsEmpty || BonusesList.Count != bonusesListToCompare.Count) {
				return false;
			}

			// True only when every entry equals the entry at the same index in the other list.
			return !BonusesList.Where((t, i) => !t.Equals(bonusesListToCompare[i])).Any(t => true);
		}

		private static SingleBuildingBonus GetMiningAccelerationBonus(Resources miningAcceleration, int sotId)
		{
			if (miningAcceleration == null) {
				return null;
			}
			// Scaling is applied to the result of Clone, not to the level info's own object.
			Resources bonus = miningAcceleration.Clone();
			bonus.Scale(Percentage);

			return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.ResourceMiningAcceleration, bonus, sotId);
		}

		/// <summary>
		/// Needs both percents, and they must differ by more than zero and have at least one of
		/// them below 100. Example: attack 50 and defence 30 gives true; 40 and 40 gives false; 100
		/// and 120 gives false.
		/// </summary>
		private static bool HasFreeResurectionBonus(BuildingLevelInfo levelInfo)
		{
			double? freeDefResurrectionPercent = levelInfo.FreeLossesResurrectionPercentDefence;
			double? freeOfRessurectionPercent = levelInfo.FreeLossesResurrectionPercentAttack;

			if (!freeDefResurrectionPercent.HasValue || !freeOfRessurectionPercent.HasValue)
				return false;

			return
				(MathHelper.IsGreaterThanZero(Math.Abs(freeOfRessurectionPercent.Value - freeDefResurrectionPercent.Value))) &&
				(freeOfRessurectionPercent.Value < Percentage || (freeDefResurrectionPercent.HasValue && freeDefResurrectionPercent.Value < Percentage));
		}

		private static bool CheckConsumptionBonus(double percent, int sotId)
		{
			// Any non-zero percent, positive or negative, qualifies.
			bool res = MathHelper.IsGreaterThanZero(Math.Abs(percent));
			return res || sotId == CrystalLaboratoryId;
		}

		/// <summary>
		/// Each block below is independent and checks one level info field. The yield order only
		/// matters for entries of equal type, because the constructor sorts by type.
		/// </summary>
		private static IEnumerable<SingleBuildingBonus> GetBonusList(BuildingLevelInfo levelInfo, int sotId, int level)
		{
			// Consumption Bonus Percent
			if (levelInfo == null) {
				yield break;
			}

			if (CheckConsumptionBonus(levelInfo.ConsumptionBonusPercent, sotId)) {
				// The percent is rounded to an int, so 12.6 becomes 13.
				yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.ConsumptionBonusPercent, (int)Math.Round(levelInfo.ConsumptionBonusPercent), sotId);
			}
			if (!levelInfo.ConsumptionBonusPercents.IsNullOrEmpty()) {
				bool Filter(KeyValuePair<int, double> kvp)
				{
					return CheckConsumptionBonus(kvp.Value, sotId);
				}
				// Each per-key percent becomes its own entry of the same type as the single
				// percent above, so several ConsumptionBonusPercent entries can appear.
				foreach (KeyValuePair<int, double> kvp in levelInfo.ConsumptionBonusPercents.Where(Filter)) {
					yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.ConsumptionBonusPercent, (int)Math.Round(kvp.Value), sotId);
				}
			}

			// Building Acceleration
			if (levelInfo.BuildingAcceleration.HasValue) {
				yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.BuildingAcceleration, levelInfo.BuildingAcceleration.Value, sotId);
			}

			// Caravan Quantity
			if (levelInfo.CaravanQuantity.HasValue) {
				yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.CaravanQuantity, levelInfo.CaravanQuantity.Value, sotId);
			}

			// Caravan Capacity Percent
			if (levelInfo.CaravanCapacityPercent.HasValue) {
				yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.CaravanCapacityPercent, levelInfo.CaravanCapacityPercent.Value, sotId);
			}

			// Caravan Speed
			if (levelInfo.CaravanSpeed.HasValue) {
				yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.CaravanSpeed, levelInfo.CaravanSpeed.Value, sotId);
			}

			// Defence Bonus Points
			if (levelInfo.DefenceBonusPoints.HasValue) {
				yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.DefenceBonusPoints, levelInfo.DefenceBonusPoints.Value, sotId);
			}

			// Free Losses Resurrection Power
			if (levelInfo.FreeLossesPowerLimit.HasValue) {
				yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.FreeLossesResurrectionPower, levelInfo.FreeLossesPowerLimit.Value, sotId);
			}

			// Free Resurrection
			if (HasFreeResurectionBonus(levelInfo) && levelInfo.FreeLossesResurrectionPercentAttack.HasValue && levelInfo.FreeLossesResurrectionPercentDefence.HasValue) {
				yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.FreeResurrection,
					new[] { levelInfo.FreeLossesResurrectionPercentAttack.Value.ToString(CultureInfo.InvariantCulture), levelInfo.FreeLossesResurrectionPercentDefence.Value.ToString(CultureInfo.InvariantCulture) },
					sotId);
			} else {
				if (levelInfo.FreeLossesResurrectionPercentAttack.HasValue && !levelInfo.FreeLossesResurrectionPercentDefence.HasValue) {
					yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.FreeOffenseResurrection,
						levelInfo.FreeLossesResurrectionPercentAttack.Value,
						sotId);
				}
				if (!levelInfo.FreeLossesResurrectionPercentAttack.HasValue && levelInfo.FreeLossesResurrectionPercentDefence.HasValue) {
					yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.FreeDefenseResurrection,
						levelInfo.FreeLossesResurrectionPercentDefence.Value,
						sotId);
				}
			}

			if (levelInfo.DefenceIntelligencePoints.HasValue) {
				yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.DefenceIntelligencePoints, levelInfo.DefenceIntelligencePoints.Value, sotId);
			}

			if (levelInfo.NumberOfAllies.HasValue) {
				yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.NumberOfAllies, levelInfo.NumberOfAllies.Value, sotId);
			}

			if (levelInfo.MineRadarRadius.HasValue) {
				yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.MineRadarRadius, levelInfo.MineRadarRadius.Value, sotId);
			}

			if (levelInfo.MaxHideTroopsPower.HasValue) {
				yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.MaxHideTroopsPower, levelInfo.MaxHideTroopsPower.Value, sotId);
			}

			if (levelInfo.ResearchAcceleration.HasValue) {
				yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.ResearchAcceleration, levelInfo.ResearchAcceleration.Value, sotId);
			}

			// The acceleration entry is emitted only when there is no queue hours limit, and only
			// the first dictionary value is used.
			if (!levelInfo.TroopsAcceleration.IsNullOrEmpty() && levelInfo.TroopsQueueHoursLimit.IsNullOrEmpty()) {
				yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.TroopsAcceleration, levelInfo.TroopsAcceleration.First().Value, sotId);
			}

			if (!levelInfo.TroopsQueueHoursLimit.IsNullOrEmpty()) {
				// Only the first hours value is used; it is shown in short date format.
				var time = TimeSpan.FromHours(levelInfo.TroopsQueueHoursLimit.First().Value);
				yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.TroopsQueueHoursLimit, FormatHelper.GetDateTimeString(time, DateFormatModes.Short, false, true, false, false), sotId);
			}

			// Resource production also requires a non-empty resource set, while the resource
			// entries below only require non-null.
			if (levelInfo.Resources != null && !levelInfo.Resources.IsEmpty()) {
				yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.ResourceProduction, levelInfo.Resources, sotId);
			}

			if (levelInfo.MiningAcceleration != null) {
				yield return GetMiningAccelerationBonus(levelInfo.MiningAcceleration, sotId);
			}

			if (levelInfo.ProtectedResources != null) {
				yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.ResourceProtection, levelInfo.ProtectedResources, sotId);
			}

			if (levelInfo.StorageLimit != null) {
				yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.ResourceStorageLimit, levelInfo.StorageLimit, sotId);
			}

			if (levelInfo.LocalStorageLimit != null) {
				yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.ResourceLocalStorageLimit, levelInfo.LocalStorageLimit, sotId);
			}

			bool attackBonusExistence = !levelInfo.TroopsAttackBonus.IsNullOrEmpty();
			bool defBonusExistence = !levelInfo.TroopsDefBonus.IsNullOrEmpty();

			if (attackBonusExistence || defBonusExistence) {
				// Types outside every defensive group get one combined entry, in which a missing
				// side shows as "-".
				if (!DefBuildingTypes.Any(b => CollectionsExtensions.Contains(b, sotId))) {
					yield return GetOffAndDeffTroopsBonus(levelInfo, sotId);
				} else {
					if (attackBonusExistence) {
						yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.TroopsAttackBonus, levelInfo.TroopsAttackBonus.First().Value, sotId);
					}

					if (defBonusExistence) {
						yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.TroopsDefBonus, levelInfo.TroopsDefBonus.First().Value, sotId);
					}
				}
			}

			if (!levelInfo.TroopsMovedToBunkerAfterFinished.IsNullOrEmpty()) {
				// Emitted, with empty text, only when at least one value is above zero.
				if (levelInfo.TroopsMovedToBunkerAfterFinished.Any(b => MathHelper.IsGreaterThanZero(b.Value))) {
					yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.TroopsMovedToBunkerAfterFinished, string.Empty, sotId);
				}
			}

			if (levelInfo.DynamicResourceMiningSpeedBonusPercent != null) {
				yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.DynamicResourceMiningSpeedBonusPercent, levelInfo.DynamicResourceMiningSpeedBonusPercent.GetAny(), sotId);
			}

			// Both alliance help entries are omitted while the feature is off, whatever the level
			// info holds.
			if (AppModel.Settings.Features.AllianceHelp.Enabled) {
				if (levelInfo.AllianceHelpMaxConstructionBoostSeconds > 0) {
					// The shown value is the total boost, not the per-member one; see
					// GetAllianceHelpMaxConstructionBoost.
					yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.AllianceHelpMaxConstructionBoostSeconds, GetAllianceHelpMaxConstructionBoost(levelInfo), sotId);
				}

				if (levelInfo.AllianceHelpMaxMembersAbleToRespond > 0) {
					yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.AllianceHelpMaxMembersAbleToRespond, levelInfo.AllianceHelpMaxMembersAbleToRespond, sotId);
				}
			}

			if (levelInfo.GemCraftLevelLimit.HasValue) {
				yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.GemCraftLevelLimit, levelInfo.GemCraftLevelLimit.Value, sotId);
			}

			if (sotId == CommandCenterId && AppModel.Settings.Features.ExternalSlots.BuildingsEnabled) {
				int[] maxScrews = AppModel.Settings.Features.ExternalSlots.BuildingsSettings.MaxScrewsByCommandCenterLevel;
				// Levels are 1-based while the settings array is 0-based, so level 3 reads
				// maxScrews[2]. A level past the array's end yields no entry.
				int index = level - 1;
				if (!maxScrews.IsNullOrEmpty() && maxScrews.Length > index) {
					yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.ScrewsStorage, maxScrews[index], sotId);
				}
			}

			// Troops Queue Count Limit
			TroopsGroupId? regularUnitGroup = GetRegularTroopsGroupId(sotId);
			// Only the four type ids mapped in GetRegularTroopsGroupId get a queue limit entry.
			if (regularUnitGroup.HasValue) {
				Dictionary<int, long> countLimit = levelInfo.TroopsQueueCountLimit;
				if (!countLimit.IsNullOrEmpty()) {
					long regularUnitLimit;
					// The alliance center needs both its regular group key and the
					// AdditionalInfantry key, and at least one positive limit. Example: 0 and 20
					// still yields the entry with values "0" and "20".
					if (sotId == AllianceCenterId) {
						long additionalUnitLimit;
						if (countLimit.TryGetValue((int)regularUnitGroup.Value, out regularUnitLimit) &&
							countLimit.TryGetValue((int)TroopsGroupId.AdditionalInfantry, out additionalUnitLimit)) {
							if (additionalUnitLimit > 0 || regularUnitLimit > 0) {
								yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.TroopsQueueCountLimit, new[] {
									regularUnitLimit.ToString(),
									additionalUnitLimit.ToString()
								}, sotId);
							}
						}
					} else if (countLimit.TryGetValue((int)regularUnitGroup.Value, out regularUnitLimit)) {
						yield return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.TroopsOrderSizeLimit, regularUnitLimit.ToString(CultureInfo.InvariantCulture), sotId);
					}
				}
			}
		}

		private static string GetAllianceHelpMaxConstructionBoost(BuildingLevelInfo levelInfo)
		{
			// Per-member boost seconds times the number of members who can respond. Example: 300 ×
			// 10 = 3000 seconds, formatted in full mode; a member count of 0 gives a zero
			// duration.
			int totalMaxHelpSeconds = levelInfo.AllianceHelpMaxConstructionBoostSeconds * levelInfo.AllianceHelpMaxMembersAbleToRespond;
			return FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(totalMaxHelpSeconds), DateFormatModes.Full, false, false, false, false);
		}

		private static SingleBuildingBonus GetOffAndDeffTroopsBonus(BuildingLevelInfo levelInfo, int sotId)
		{
			// Uses only the first value of each dictionary; a missing dictionary counts as 0.
			int troopsAdded = !levelInfo.TroopsAttackBonus.IsNullOrEmpty() ? levelInfo.TroopsAttackBonus.First().Value : 0;
			int resources = !levelInfo.TroopsDefBonus.IsNullOrEmpty() ? levelInfo.TroopsDefBonus.First().Value : 0;

			// A value of zero or below is shown as "-" rather than as a formatted number. Example:
			// attack 15 and defence 0 give the localized attack text and "-".
			string offStr = troopsAdded > 0 ? Localizer.Instance.Localize("controls-buildingInfoControl-bonusName-troopsOffAndDefBonus-offfense-valueFormat", troopsAdded) : "-";
			string deffStr = resources > 0 ? Localizer.Instance.Localize("controls-buildingInfoControl-bonusName-troopsOffAndDefBonus-deff-valueFormat", resources) : "-";

			return new SingleBuildingBonus(SingleBuildingBonus.BuildingBonusType.TroopsOffAndDefBonus, new[] { offStr, deffStr }, sotId);
		}

		/// <summary>
		/// Building types not listed here have no regular troop group and return null.
		/// </summary>
		private static TroopsGroupId? GetRegularTroopsGroupId(int buildingType)
		{
			switch (buildingType) {
				case AllianceCenterId:
					return TroopsGroupId.Infantry;

				case CasematesId:
					return TroopsGroupId.Artillery;

				case MotorPoolId:
					return TroopsGroupId.Armoured;

				case AirportBigId:
					return TroopsGroupId.Aerospace;
				
				default:
					return null;
			}
		}
	}
}
