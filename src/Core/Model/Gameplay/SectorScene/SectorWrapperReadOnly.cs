/*
 * Answers read-only questions about a user's sector scene: it finds buildings by id, type, slot
 * and level, and sums per-level values from static building data into defence, troop bonus and
 * free-losses figures. The scene, sector and game data are taken from the user once in the
 * constructor. The wrapper supplies effects, quests and normalization time. Most lookups scan
 * Scene.SceneObjects, while the defence and troop bonus sums walk Buildings. Buildings and
 * SlotsForSceneObjects are not assigned in this class. It also decides whether a resource building
 * can be clicked and schedules notifications for building levels that unlock later.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.SectorScene {
	public abstract class SectorWrapperReadOnly {
		/// <summary>
		/// Used by CanClickResourceBuilding: at least 1 stored resource while quest prototype -1 is
		/// open, otherwise 5, and at least 5 minutes between clicks on the same building.
		/// </summary>
		public const int ClickerMinResourcesAmountWithQuest = 1;
		public const int ClickerMinResourcesAmount = 5;
		public const int ClickerCollectMinutesDelay = 5;
		protected Dictionary<long, ClickedBuildingInfo> ClickedBuildings = new Dictionary<long, ClickedBuildingInfo>();

		/// <summary>
		/// GetBuildingOnSlot uses the indexer, so a slot id with no key throws
		/// KeyNotFoundException; GetTargetSlot reads a null value as a free slot.
		/// </summary>
		protected Dictionary<int, SceneObject> SlotsForSceneObjects;

		public UserEvent
			OnUserInfoChanged = new UserEvent("Sector.OnUserInfoChanged"),
			OnSkinChanged = new UserEvent("Sector.SkinChanged");

		public UserEvent<SceneObject> OnBuildingsAdded = new UserEvent<SceneObject>("Sector.OnBuildingsAdded");
		public UserEvent<SceneObject> OnBuildingsRemoved = new UserEvent<SceneObject>("Sector.OnBuildingsRemoved");

		public UserEvent<SceneObject> OnBuildingFinished = new UserEvent<SceneObject>("Sector.OnBuildingFinished");

		public UserEvent<SceneObject>
			OnBuildingUpgradeStarted = new UserEvent<SceneObject>("Sector.OnBuildingUpgradeStarted");

		protected readonly Scene Scene;
		protected readonly Sector Sector;
		protected readonly UserGameData GameData;
		protected readonly UserWrapper User;
		/// <summary>
		/// A building with no entry reads as default(DateTime), so its first click passes the delay
		/// check.
		/// </summary>
		protected Dictionary<long, DateTime> LastClickedBuildingsTime = new Dictionary<long, DateTime>();


		protected static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);


		/// <summary>
		/// The user wrapper is kept apart from the game data because effects, quests and
		/// normalization time are read through it.
		/// </summary>
		protected SectorWrapperReadOnly(User user, UserWrapper wrapper)
		{
			Scene = user.GameData.Sector.SectorScene.MustBeUpdatable();
			Sector = user.GameData.Sector.MustBeUpdatable();
			GameData = user.GameData.MustBeUpdatable();
			User = wrapper;
		}

		public ReadOnlyCollection<SceneObject> Buildings { get; protected set; }
		public ReadOnlyCollection<long> BuildingsDeletedByUserTypeIds { get; protected set; }
		public string Name { get { return Sector.Name; } }
		public string Avatar { get { return Sector.Avatar; } }

		public SceneObject GetBuilding(long id)
		{
			// Linear scan; returns null when no scene object has the id.
			return Scene.SceneObjects.FirstOrDefault(o => o.Id == id);
		}

		public SceneObject GetBuildingOnSlot(int slotId)
		{
			return SlotsForSceneObjects[slotId];
		}

		/// <summary>
		/// Returns the first match in scene order, not the highest level; the default minLevel of 0
		/// also matches level-0 objects.
		/// </summary>
		public SceneObject GetBuildingByType(int typeId, int minLevel = 0)
		{
			return Scene.SceneObjects.FirstOrDefault(o => o.TypeId == typeId && o.Level >= minLevel);
		}

		/// <summary>
		/// Deferred query: Scene.SceneObjects is read again each time the result is enumerated.
		/// </summary>
		public IEnumerable<SceneObject> GetBuildings(int typeId, int minLevel)
		{
			return Scene.SceneObjects.Where(o => o.Type.Id == typeId && o.ConstructionInfo.Level >= minLevel);
		}

		public IEnumerable<SceneObject> GetBuildings(int typeId, int slotId, int minLevel)
		{
			return Scene.SceneObjects.Where(
				o => o.Type.Id == typeId && o.ConstructionInfo.Level >= minLevel && o.GraphicsInfo.SlotId == slotId);
		}

		/// <summary>
		/// Only a level above 0 counts as active.
		/// </summary>
		public IEnumerable<SceneObject> GetActiveBuildings()
		{
			return Scene.SceneObjects.Where(o => o.ConstructionInfo.Level > 0);
		}

		public IEnumerable<SceneObject> GetBuildingsByType(int sotId)
		{
			return Scene.SceneObjects.Where(so => so.TypeId == sotId);
		}

		public int GetBuildingsCount(int typeId, int minLevel)
		{
			return Scene.SceneObjects.Count(o => o.Type.Id == typeId && o.ConstructionInfo.Level >= minLevel);
		}

		/// <summary>
		/// With no type ids passed the result is false.
		/// </summary>
		public bool HasAnyBuilding(params int[] typeIds)
		{
			return Scene.SceneObjects.Any(so => typeIds.Contains(so.TypeId));
		}

		public bool HasActiveBuilding(int typeId, int level, int count)
		{
			// A count of 0 or less is always satisfied.
			return Scene.SceneObjects.Count(so => so.TypeId == typeId && so.ConstructionInfo.Level >= level) >= count;
		}

		/// <summary>
		/// With exceptReparing true, broken buildings under construction are left out.
		/// </summary>
		public SceneObject[] GetBuildingInConstructionProgress(bool exceptReparing = true)
		{
			return
				Scene.SceneObjects.Where(
						so => so.ConstructionInfo.IsInProgress && (!exceptReparing || !so.BuildingInfo.Broken))
					.ToArray();
		}

		/// <summary>
		/// Also keeps only buildings that need a worker; ConstructionFinishTime.Value throws if an
		/// in-progress building has no finish time.
		/// </summary>
		public List<DateTime> GetBuildingFinishTimes(bool exceptReparing = true)
		{
			return
				Scene.SceneObjects.Where(
						so =>
							so.ConstructionInfo.IsInProgress && (!exceptReparing || !so.BuildingInfo.Broken)
							&& WorkerWrapperReadOnly.IsBuildingNeedWorker(so))
					.Select(so => so.ConstructionInfo.ConstructionFinishTime.Value).ToList();
		}

		public int GetRadarLevel()
		{
			// Only the first radar in scene order is read; 0 when there is none.
			var radar = GetBuildingsByType(SceneObjectTypeId.RADAR).FirstOrDefault();
			return radar == null ? 0 : radar.Level;
		}

		/// <summary>
		/// maxLevel is exclusive and foundSoLevel starts at 0, so level-0 buildings are never
		/// returned. Example: levels 3, 7 and 5 with maxLevel 7 give 3, then skip 7, then 5, so the
		/// result is the level-5 building.
		/// </summary>
		public SceneObject GetBuildingWithMaxLevel(int typeId, int minLevel = 0, int? maxLevel = null)
		{
			SceneObject result = null;
			int foundSoLevel = 0;
			foreach (var so in GetBuildings(typeId, minLevel))
			{
				if (so.Level > foundSoLevel && (maxLevel.HasValue && so.Level < maxLevel.Value || !maxLevel.HasValue))
				{
					result = so;
					foundSoLevel = so.Level;
				}
			}
			return result;
		}

		public SceneObject GetBuildingOfSameGroupInProgress(SceneObjectType sot)
		{
			// Returns null for a non-building type, a non-functional building type, or type id
			// 800.
			if (!sot.IsBuilding || sot.BuildingInfo != null && !sot.BuildingInfo.IsFunctional || sot.Id == 800) {
				return null;
			}

			// sot is only used by the guard above; the result is the functional in-progress
			// building of any type with the least time left, excluding type 800.
			return Scene.SceneObjects
				.Where(so => so.ConstructionInfo.IsInProgress && so.ConstructionInfo.LeftTime.HasValue
				             && so.Type.BuildingInfo.IsFunctional && so.Type.Id != 800)
				.OrderBy(so => so.ConstructionInfo.LeftTime)
				.FirstOrDefault();
		}

		/// <summary>
		/// Get sum of all defence pointd for buildings in sector and add to result power
		///  effect bonus (e.g from dragon equipment)
		/// </summary>
		/// <param name="slotKind">Only buildings on slot with that slot kind will be accounted</param>
		public int GetSectorDefence(SlotKindId? slotKind = null)
		{
			int basePower = 0;
			foreach (SceneObject so in Buildings) {
				// Level-0 buildings never add points; with a slot kind given, other kinds are
				// skipped.
				if (so.Level == 0 || slotKind != null && slotKind != so.Type.BuildingInfo.SlotKind) {
					continue;
				}

				int? defencePower = so.Type.BuildingInfo.GetLevelInfo(so.Level).DefenceBonusPoints;
				if (defencePower != null) {
					basePower += (int)defencePower;
				}
			}

			int cityTotal = 0;
			// The skin bonus is added only for the whole sector, not for one slot kind.
			if (slotKind == null) {
				cityTotal += GetCitySkinDefencePower();
			}

			double bonusEffect = 1;
			// The effect is applied as a percentage of basePower only. Example: basePower 150,
			// bonusEffect 1.2 and cityTotal 30 give round(180 + 30) = 210.
			bonusEffect += User.Effect.GetPowerEffect(EffectTypeId.DragonSectorDefenceBonus) / 100;

			return (int)Math.Round(basePower * bonusEffect + cityTotal);
		}

		public int? GetTargetSlot(int sotId)
		{
			int? slotId = null;
			// Takes the first slot of the type's slot kind, in static slot order, whose map value
			// is null; returns null when every such slot is taken.
			SceneObjectType sot = StaticData.GetObjectType(sotId);
			SlotInfo slot = StaticData.Current.SlotData.Slots.Where(s => s.KindId == sot.BuildingInfo.SlotKind)
				.FirstOrDefault(s => GetBuildingOnSlot(s.Id) == null);
			if (slot != null) {
				slotId = slot.Id;
			}

			return slotId;
		}

		public bool HasActiveBunker()
		{
			// With the bunker feature off, no bunker counts as active.
			if (!AppModel.Settings.Features.Unit.BunkerEnabled) {
				return false;
			}

			SceneObject bunker = GetBuildingByType(SceneObjectTypeId.BUNKER);
			if (bunker == null) {
				return false;
			}

			// Depends on whether the bunker's current level allows hiding troops.
			return bunker.Type.BuildingInfo.GetLevelInfo(bunker.Level).IsAllowHideTroops;
		}

		public bool ValidateBunkerUpgrade()
		{
			if (!AppModel.Settings.Features.Unit.BunkerEnabled) {
				return false;
			}

			SceneObject bunker = GetBuildingByType(SceneObjectTypeId.BUNKER);
			// False when there is no bunker or it is already at MaxLevel.
			return bunker == null ? false : bunker.Level < bunker.MaxLevel;
		}

		/// <summary>
		/// Adds up the limits of every built building rather than keeping a maximum; level-0
		/// buildings, types without BuildingInfo and levels with no limit are skipped.
		/// </summary>
		public double GetFreeLossesPowerLimit()
		{
			double highest = 0.0;
			foreach (SceneObject building in Sector.SectorScene.SceneObjects) {
				if (building.Type.BuildingInfo == null) {
					continue;
				}
				int buildingLevel = building.Level;
				if (buildingLevel == 0) {
					continue;
				}
				
				BuildingLevelInfo info = building.Type.BuildingInfo.GetLevelInfo(buildingLevel);
				if (info == null || info.FreeLossesPowerLimit == null) {
					continue;
				}
				highest += info.FreeLossesPowerLimit.Value;
			}
			return highest;
		}
		
		/// <summary>
		/// Returns the index of the first LevelInfos entry that allows hiding troops, or null when
		/// none does or a guard fails.
		/// </summary>
		public int? GetRequiredBunkerLevel(SceneObject building)
		{
			if (building == null || building.Type == null || building.Type.SaleableInfo == null || building.Type.BuildingInfo.LevelInfos == null) {
				return null;
			}
			for (int i = 0; i < building.Type.BuildingInfo.LevelInfos.Length; i++) {
				if (!building.Type.BuildingInfo.LevelInfos[i].IsAllowHideTroops) {
					continue;
				}
				return i;
			}
			return null;
		}

		/// <summary>
		/// Sums the speed bonus each built building's current level gives troop type typeId; levels
		/// past the LevelInfos length are skipped and the integer sum is returned as a double.
		/// </summary>
		public double GetTroopsSpeedBonus(int typeId)
		{
			int result = 0;
			foreach (SceneObject so in Buildings) {
				var level = so.Level;
				if (level == 0 || so.Type.BuildingInfo.LevelInfos.Length < level) {
					continue;
				}

				BuildingLevelInfo buildingLevelInfo = so.Type.BuildingInfo.GetLevelInfo(level);

				int bonus;
				if (buildingLevelInfo.TroopsMoveSpeedBonus != null
				    && buildingLevelInfo.TroopsMoveSpeedBonus.TryGetValue(typeId, out bonus)) {
					result += bonus;
				}
			}
			return result;
		}

		/// <summary>
		/// Same walk as GetTroopsSpeedBonus, summing TroopsAttackBonus for the troop type.
		/// </summary>
		public double GetTroopsAttackBonus(int typeId)
		{
			int result = 0;
			foreach (SceneObject so in Buildings) {
				var level = so.Level;
				if (level == 0 || so.Type.BuildingInfo.LevelInfos.Length < level) {
					continue;
				}

				BuildingLevelInfo buildingLevelInfo = so.Type.BuildingInfo.GetLevelInfo(level);

				int bonus;
				if (buildingLevelInfo.TroopsAttackBonus != null
				    && buildingLevelInfo.TroopsAttackBonus.TryGetValue(typeId, out bonus)) {
					result += bonus;
				}
			}
			return result;
		}

		/// <summary>
		/// Same walk as GetTroopsSpeedBonus, summing TroopsDefBonus for the troop type.
		/// </summary>
		public double GetTroopsDefenceBonus(int typeId)
		{
			int result = 0;
			foreach (SceneObject so in Buildings) {
				var level = so.Level;
				if (level == 0 || so.Type.BuildingInfo.LevelInfos.Length < level) {
					continue;
				}
				
				BuildingLevelInfo buildingLevelInfo = so.Type.BuildingInfo.GetLevelInfo(level);

				int bonus;
				if (buildingLevelInfo.TroopsDefBonus != null
				    && buildingLevelInfo.TroopsDefBonus.TryGetValue(typeId, out bonus)) {
					result += bonus;
				}
			}
			return result;
		}


		public UserCitySkinData SkinData { get { return GameData.CitySkinsData; } }

		/// <summary>
		/// Null when the user has no skin data or no temporary skins.
		/// </summary>
		public TemporarySectorSkinData TempSkinData
		{
			get { return GameData.CitySkinsData == null ? null : GameData.CitySkinsData.TemporarySectorSkinData; }
		}

		/// <summary>
		/// The owned temporary skin boxes, or null when there are none.
		/// </summary>
		public List<TemporarySkinBox> GetTemporarlySkinBoxes()
		{
			var data = TempSkinData;
			return data == null || data.SkinBoxes.IsNullOrEmpty() ? null : data.SkinBoxes.Values.ToList();
		}

		/// <summary>
		/// When the active temporary skin's effect ends, or null when no such effect is active.
		/// </summary>
		public DateTime? GetActiveTempSkinExpiratonDate()
		{
			var effect = User.Effect.GetActiveEffectForCurrentUser(EffectTypeId.TemporarySectorSkin);
			return effect == null || effect.ActiveState == null ? (DateTime?) null : effect.ActiveState.Until;
		}

		public int GetCitySkinDefencePower()
		{
			// A CurrentSkinTypeId of -1 means no skin is applied, so it gives 0, as does a missing
			// skin type or bonus.
			if (GameData.CitySkinsData == null || GameData.CitySkinsData.CurrentSkinTypeId == -1) {
				return 0;
			}

			SectorSkinType skinType = StaticData.GetSectorSkinType(GameData.CitySkinsData.CurrentSkinTypeId);
			if (skinType == null) {
				return 0;
			}

			var bonus = skinType.DefenceBonusPoints;
			return bonus.HasValue ? bonus.Value : 0;
		}

		public bool CanClickResourceBuilding(SceneObject building)
		{
			DateTime time;
			LastClickedBuildingsTime.TryGetValue(building.Id, out time);
			// An open state for quest prototype -1 lowers the required stored amount from 5 to 1.
			int requiredAmount = User.Quests.HasOpenStateByPrototype(-1)
				? ClickerMinResourcesAmountWithQuest : ClickerMinResourcesAmount;

			// All three must hold. Example: last click at 10:00 means a click is allowed only when
			// normalization time is strictly after 10:05.
			return building.BuildingInfo.LocalStorage != null
				&& (int) building.BuildingInfo.LocalStorage.GetAny() >= requiredAmount
				&& time.AddMinutes(ClickerCollectMinutesDelay) < User.Normalization.Time;
		}

		public void ScheduleBuildingsNotification()
		{
			DateTime normalizationTime = GameData.NormalizationTime;
			DateTime registrationTime = GameData.CommonData.RegistrationTime;
			// The user's age is measured from registration to the game data's normalization time.
			TimeSpan currentUserAge = normalizationTime.Subtract(registrationTime);

			foreach (SceneObject building in Buildings) {
				SceneObjectType type = building.Type;
				int level = building.Level;

				SaleableLevelInfo levelInfo = type.SaleableInfo.GetLevelInfo(level);
				if (levelInfo == null) {
					continue;
				}
				double availableAfterRegistrationHours = levelInfo.AvailableAfterRegistrationHours;
				// Levels already unlocked at the current age are skipped. Example: 48 hours
				// required and an age of 30 hours schedules a notice at registration plus 48
				// hours, keyed by the building id cast to int.
				if (availableAfterRegistrationHours <= currentUserAge.TotalHours) {
					continue;
				}

				AppModel.LocalNotifications.ScheduleBuildingAvailable((int)building.Id,
					registrationTime.AddHours(availableAfterRegistrationHours));
			}
		}
	}
}
