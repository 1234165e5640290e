/*
 * Classifies a building scene object for the building info form and builds its text lines:
 * function, lock state, bonus display, description kind, construction section, level, storage and
 * extra descriptions. GetBuildingStateType's result feeds GetConstructionInfoType and
 * GetBuildingDescriptionType. GetBuildingBonusType's result feeds GetBuildingDescriptionType and
 * GetGependentObjectsType. IsInstantUpgradeAvailable runs the state and construction checks
 * itself. The class keeps no state beyond constants and two read-only id arrays, and all localized
 * text comes from Localizer.Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;
using Assets.Core.Model.Gameplay;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public static class BuildingInfoHelper
    {
        /// <summary>
        /// Selects the construction section the form shows: build data, the list of unmet
        /// requirements, or nothing; GetConstructionInfoType decides it.
        /// </summary>
        public enum BuildingConstructionInfoType
        {
            ConstructionInfo,
            RequiredInfo,
            None
        }

        public enum BuildingFunctionType
        {
            Regular,
            Decor,
            Defense,
            Military
        }

        /// <summary>
        /// Build means the object is already built (IsBuilt true), while Unlocked means it is not
        /// built yet and nothing blocks it.
        /// </summary>
        public enum BuildingStateType
        {
            Locked,
            Unlocked,
            LockedRequireAchievement,
            Build,
            LockedByUserLevel
        }

        /// <summary>
        /// CurrentAndNextLevel is chosen only for built, upgradeable objects, so both levels can be
        /// shown side by side.
        /// </summary>
        public enum BuildingBonusType
        {
            CurrentLevel,
            CurrentAndNextLevel,
            None
        }

        public enum BuildingDescriptionType
        {
            BonusWithDependences,
            BonusWithoutDependences,
            ResourceWithStorage,
            None,
        }


        /// <summary>
        /// Level read for objects still at level 0, and the highest level at which
        /// IsBuildingUILocked can report a lock.
        /// </summary>
        private const int MinBuildingLevel = 1;

        /// <summary>
        /// Raw type ids matched against SceneObject.TypeId in GetResourceBuildingDescription.
        /// </summary>
        private const int BunkerTypeId = 150;

        private const int WarehouseResourcesTypeId = 850;


        /// <summary>
        /// Ids for which IsBuildingUILocked returns false before any type info is read.
        /// </summary>
        private static readonly int[] NonLockedBuildings =
        {
            BuildingTypeId.BuildingIdCommandCenter,
            BuildingTypeId.BuildingIdResearchCenter
        };


        /// <summary>
        /// Ids treated as having bonuses even when their BuildingBonus is null or empty; both
        /// GetBuildingBonusType and GetBuildingDescriptionType consult it.
        /// </summary>
        private static readonly int[] BuildingsWithoutBonusDependences =
        {
            BuildingTypeId.BuildingIdGemsLab,
            BuildingTypeId.BuildingIdUraniumPreparationFactory,
            BuildingTypeId.BuildingIdMetallurgicalComplex,
            BuildingTypeId.BuildingIdBunker
        };


        /// <summary>
        /// Slot kind is tested before the IsDecor flag, so a building in the Decor slot kind comes
        /// back as Defense; Decor and Military are returned only when no listed slot kind matched.
        /// </summary>
        public static BuildingFunctionType GetBuildingFunctionalType(SceneObject so)
        {
            BuildingTypeInfo info = so.Type.BuildingInfo;

            if (info.SlotKind == SlotKindId.Decor ||
                info.SlotKind == SlotKindId.Gate ||
                info.SlotKind == SlotKindId.Robots ||
                info.SlotKind == SlotKindId.Turrets)
            {
                return BuildingFunctionType.Defense;
            }

            if (info.IsDecor)
                return BuildingFunctionType.Decor;

            if (info.IsMilitary)
                return BuildingFunctionType.Military;

            return BuildingFunctionType.Regular;
        }

        /// <summary>
        /// Checks run in order: a built resource building with a positive storage limit at the
        /// given level wins; then bonuses with dependent objects unless the state is Build; then
        /// bonuses without dependents, or any id in BuildingsWithoutBonusDependences whatever
        /// bonusType is. Example: built, CurrentLevel, dependents present, id not listed, so the
        /// result is None.
        /// </summary>
        public static BuildingDescriptionType GetBuildingDescriptionType(SceneObject sceneObject, int level, bool dependentObjExistance, BuildingBonusType bonusType, BuildingStateType stateType)
        {
            BuildingTypeInfo info = sceneObject.Type.BuildingInfo;
            // The level info may be null for the given level; the null check comes before
            // LocalStorageLimit so the first test cannot throw.
            var levelInfo = info.GetLevelInfo(level);

            if (info.IsResource && levelInfo != null && levelInfo.LocalStorageLimit != null && levelInfo.LocalStorageLimit.GetAny() > 0 && sceneObject.IsBuilt)
                return BuildingDescriptionType.ResourceWithStorage;

            if (dependentObjExistance && bonusType != BuildingBonusType.None && stateType != BuildingStateType.Build)
                return BuildingDescriptionType.BonusWithDependences;

            if ((!dependentObjExistance && bonusType != BuildingBonusType.None) || BuildingsWithoutBonusDependences.Contains(sceneObject.TypeId))
                return BuildingDescriptionType.BonusWithoutDependences;

            return BuildingDescriptionType.None;
        }


        /// <summary>
        /// The localized name of a building bonus; the bonus helper of the views gives its key.
        /// </summary>
        public static string GetBuildingBonusName(Core.Model.Gameplay.BuildingBonuses.SingleBuildingBonus.BuildingBonusType type)
        {
            return Localizer.Instance.Localize(Core.Model.AppModel<Core.Model.Gameplay.BuildingBonuses.IBuildingBonusesHelper>.Impl.GetBonusName((int)type));
        }

        /// <summary>
        /// Without bonus params every dependent object is listed; beside them only the first.
        /// </summary>
        public static BuildingDependentObjContext.DependentObjectsType GetGependentObjectsType(BuildingBonusType bonusType)
        {
            return bonusType == BuildingBonusType.None ? BuildingDependentObjContext.DependentObjectsType.Total : BuildingDependentObjContext.DependentObjectsType.Shortened;
        }


        /// <summary>
        /// An achievement requirement wins over everything; any other missing object except black
        /// market pack items gives Locked. A list holding only such items falls through to the
        /// user-level check and then to built or unbuilt.
        /// </summary>
        public static BuildingStateType GetBuildingStateType(SceneObject so)
        {
            if (so.Buyable.MissingObjects != null)
            {
                bool result = so.Buyable.MissingObjects.Any(mo => mo.RequiredType == RequiredType.Achievement);
                if (result) return BuildingStateType.LockedRequireAchievement;

                result = so.Buyable.MissingObjects.Any(mo => mo.RequiredType != RequiredType.BlackMarketPackItem);
                if (result) return BuildingStateType.Locked;
            }

            if (so.Buyable.Status == BuyableStatus.LowUserLevel)
            {
                return BuildingStateType.LockedByUserLevel;
            }

            if (!so.IsBuilt) return BuildingStateType.Unlocked;

            return BuildingStateType.Build;
        }

        /// <summary>
        /// Gives the TypeId of the first missing achievement requirement, or null when the object,
        /// its list, or such a requirement is absent.
        /// </summary>
        public static int? GetMissingAchievementId(SceneObject so)
        {
            if (so == null || so.Buyable.MissingObjects == null) return null;

            var achievementRequirement = so.Buyable.MissingObjects.FirstOrDefault(x => x.RequiredType == RequiredType.Achievement);

            return achievementRequirement != null ? achievementRequirement.TypeId : (int?)null;
        }

        /// <summary>
        /// A null or empty bonus yields None unless the type id is listed in
        /// BuildingsWithoutBonusDependences; otherwise the level-based overload decides.
        /// </summary>
        public static BuildingBonusType GetBuildingBonusType(SceneObject sceneObject, BuildingBonus bonus)
        {
            if ((bonus == null || !bonus.HasBonus()) && !BuildingsWithoutBonusDependences.Contains(sceneObject.TypeId))
                return BuildingBonusType.None;

            return GetBuildingBonusType(sceneObject);
        }


        public static BuildingBonusType GetBuildingBonusType(SceneObject sceneObject)
        {
            // Example: built and upgradeable gives CurrentAndNextLevel; unbuilt or not upgradeable
            // gives CurrentLevel.
            return !sceneObject.IsUpgradeable || !sceneObject.IsBuilt ? BuildingBonusType.CurrentLevel : BuildingBonusType.CurrentAndNextLevel;
        }


        public static BuildingConstructionInfoType GetConstructionInfoType(SceneObject sceneObject, BuildingStateType stateType, BuildingInfoTabContext.Mode mode)
        {
            // Shortened mode hides the section whatever the state.
            if (mode == BuildingInfoTabContext.Mode.Shortened) return BuildingConstructionInfoType.None;

            // Built objects get construction info only while upgradeable or broken.
            // Achievement-locked objects still show construction info, while Locked and
            // LockedByUserLevel show the requirements list.
            if (stateType == BuildingStateType.Unlocked ||
                (stateType == BuildingStateType.Build && (sceneObject.IsUpgradeable || sceneObject.BuildingInfo.Broken)) ||
                 stateType == BuildingStateType.LockedRequireAchievement)
            {
                return BuildingConstructionInfoType.ConstructionInfo;
            }

            if (stateType == BuildingStateType.Locked ||
                stateType == BuildingStateType.LockedByUserLevel)
            {
                return BuildingConstructionInfoType.RequiredInfo;
            }

            return BuildingConstructionInfoType.None;
        }


        /// <summary>
        /// Lazily yields one state per missing object except black market pack items, then at most
        /// one extra state carrying the required user level.
        /// </summary>
        public static IEnumerable<RelatedObjItemContext.State> GetRequiredObjList(SceneObject so, int? slotId)
        {
            RelatedObjItemContext.State state;
            if (so.Buyable.MissingObjects != null)
            {
                List<RequiredObject> objects = so.Buyable.MissingObjects.Where(o => o.RequiredType != RequiredType.BlackMarketPackItem).ToList();
                int lastIndex = objects.Count - 1;
                for (int i = 0; i < objects.Count; i++)
                {
                    state = new RelatedObjItemContext.State();
                    state.RequiredObject = objects[i];
                    // Only the last item has no separator, so none trails the list.
                    state.ShowSeparator = i != lastIndex;

                    yield return state;
                }
            }

            // The user-level entry needs both the low-level status and a slot id.
            if (so.Buyable.Status == BuyableStatus.LowUserLevel && slotId != null)
            {
                // Uses the current level at or above max level, otherwise the next level, so the
                // lookup stays within the object's levels.
                var levelInfo = so.Type.BuildingInfo.GetLevelInfo(so.Level >= so.MaxLevel ? so.Level : so.NextLevel);
                if (levelInfo != null && levelInfo.RequirementsBySlot != null)
                {
                    state = new RelatedObjItemContext.State();
                    state.RequiredLevel = levelInfo.RequirementsBySlot[slotId.Value].UserLevel;

                    yield return state;
                }
                else if (so.SaleableInfo.RequiredUserLevel != null)
                {
                    state = new RelatedObjItemContext.State();
                    state.RequiredLevel = so.SaleableInfo.RequiredUserLevel != null ? (long?)so.SaleableInfo.RequiredUserLevel : null;

                    yield return state;
                }
            }
        }


        /// <summary>
        /// Returns a localization key rather than localized text.
        /// </summary>
        public static string GetRequiredObjectsTitle(SceneObject sceneObject)
        {
            return !sceneObject.IsBuilt ? "forms-buildingInfo-required" : "forms-buildingInfo-requiredForUpgrade";
        }


        /// <summary>
        /// Objects at level 0 read the troop type from MinBuildingLevel of the passed type info;
        /// others use their current level info.
        /// </summary>
        public static int? GetTroopTypeId(SceneObject so, BuildingTypeInfo buildingInfo)
        {
            return so.Level != 0 ?
                so.GetBuildingLevelInfo().TroopsTypeId :
                buildingInfo.GetLevelInfo(MinBuildingLevel).TroopsTypeId;
        }


        /// <summary>
        /// True only for built, robot-kind defensive buildings with no construction in progress.
        /// </summary>
        public static bool GetDefenceButtonsVisibility(SceneObject sceneObject, BuildingTypeInfo buildingInfo, BuildingStateType buildingState)
        {
            return buildingState == BuildingStateType.Build &&
                buildingInfo.IsDefensive && buildingInfo.DefensiveKind == DefensiveKind.Robot &&
                !sceneObject.ConstructionInfo.IsInProgress;
        }

        /// <summary>
        /// Uses the object's current level and an IsEmpty test, where GetBuildingDescriptionType
        /// uses a given level and a positive GetAny value.
        /// </summary>
        private static bool IsResourceClicker(SceneObject sceneObject)
        {
            BuildingTypeInfo info = sceneObject.Type.BuildingInfo;
            var levelInfo = info.GetLevelInfo(sceneObject.Level);
            return info.IsResource && levelInfo != null && levelInfo.LocalStorageLimit != null && !levelInfo.LocalStorageLimit.IsEmpty() && sceneObject.IsBuilt;
        }

        /// <summary>
        /// Builds a format string holding only the placeholders whose parts exist, joined by blank
        /// lines; string.Format ignores arguments without a placeholder. Example: no resource text,
        /// construction items priced, troop text present gives "{1}\n\n{2}".
        /// </summary>
        public static string GetExtraDescription(SceneObject so)
        {
            ILocalizator localizator = Localizer.Instance;
            string result = string.Empty;
            string resourceBuildingDescription = GetResourceBuildingDescription(so);

            bool resourceBuildingDescriptionExists = !string.IsNullOrEmpty(resourceBuildingDescription);
            if (resourceBuildingDescriptionExists)
                result = "{0}";

            // Any positive ConstructionItems price adds the construction items requirement text.
            bool bunkerRecomendationExists = so.SaleableInfo != null && so.SaleableInfo.Price.ConstructionItems > 0;

            if (bunkerRecomendationExists)
            {
                result += resourceBuildingDescriptionExists ? "\n\n{1}" : "{1}";
            }

            var movingToBunkerTroops = GetTroopsMovingToBunkerDescription(so.Type);

            if (!string.IsNullOrEmpty(movingToBunkerTroops))
            {
                result += resourceBuildingDescriptionExists || bunkerRecomendationExists ? "\n\n{2}" : "{2}";
            }

            return string.Format(result,
                resourceBuildingDescription,
                bunkerRecomendationExists ? localizator.Localize("forms-buildingInfo-constructionItemsRequirment") : string.Empty,
                movingToBunkerTroops);
        }

        /// <summary>
        /// Only four building types have a text; any other type returns empty before the level
        /// scan.
        /// </summary>
        private static string GetTroopsMovingToBunkerDescription(SceneObjectType sot)
        {
            string nameKey;

            switch (sot.Id)
            {
                case BuildingTypeId.BuildingIdBarracks:
                    nameKey = "forms-buildingInfo-autoBunker-infantry";
                    break;
                case BuildingTypeId.BuildingIdMotorizedInfantryFactory:
                    nameKey = "forms-buildingInfo-autoBunker-armoured";
                    break;
                case BuildingTypeId.BuildingIdArtillerySystemsCenter:
                    nameKey = "forms-buildingInfo-autoBunker-artillery";
                    break;
                case BuildingTypeId.BuildingIdAirbase:
                    nameKey = "forms-buildingInfo-autoBunker-air";
                    break;
                default: return string.Empty;
            }

            // Stays 0 when no level moves troops, which gives an empty string.
            int maxLevelWhenTroopsMoving = 0;

            // Stops at the first level info listing troops moved to the bunker and stores i + 1,
            // so a match at index 2 passes 3 to the localized text.
            for (int i = 0; i < sot.BuildingInfo.LevelInfos.Length; i++)
            {
                var levelInfo = sot.BuildingInfo.LevelInfos[i];

                if (levelInfo.TroopsMovedToBunkerAfterFinished != null && levelInfo.TroopsMovedToBunkerAfterFinished.Count > 0)
                {
                    maxLevelWhenTroopsMoving = i + 1;
                    break;
                }
            }

            return maxLevelWhenTroopsMoving > 0 ? Localizer.Instance.Localize(nameKey, maxLevelWhenTroopsMoving) : string.Empty;
        }

        public static string GetResourceBuildingDescription(SceneObject sceneObject)
        {
            // Only the two fixed type ids and resource clickers get text; clickers reach the
            // default branch of the switch below.
            if (sceneObject.TypeId != BunkerTypeId &&
                !IsResourceClicker(sceneObject) && sceneObject.TypeId != WarehouseResourcesTypeId)
            {
                return string.Empty;
            }

            switch (sceneObject.TypeId)
            {
                case BunkerTypeId:
                    return Localizer.Instance.Localize("forms-buildingInfo-bunkerRecommendation");
                case WarehouseResourcesTypeId:
                    // The key chosen depends on AppViewModel.Facebook.CanUse.
                    return Localizer.Instance.Localize(AppViewModel.Facebook.CanUse ? "forms-buildingInfo-logisticCenterExtraText" : "forms-buildingInfo-logisticCenterExtraText-china");

                default:
                    return Localizer.Instance.Localize("forms-buildingInfo-resourceProduction-description");
            }
        }


        /// <summary>
        /// Unbuilt objects report the level they would be built to.
        /// </summary>
        public static int GetBuildingLevel(SceneObject sceneObject)
        {
            return !sceneObject.IsBuilt ? sceneObject.NextLevel : sceneObject.Level;
        }

        public static string GetBuildingLevelString(SceneObject sceneObject)
        {
            // Empty for unbuilt objects or types with no levels; otherwise the localized label
            // followed by level over max, e.g. "… 3/10".
            if (!sceneObject.IsBuilt || sceneObject.Type.SaleableInfo.LevelsCount < 1)
                return string.Empty;

            string level = Localizer.Instance.Localize("forms-buildingInfo-level");

            return string.Format("{0} {1}/{2}", level, sceneObject.Level, sceneObject.MaxLevel);
        }

        public static string GetProducedResourcesString(SceneObject sceneObject, BuildingLevelInfo buildingLevelInfo)
        {
            // The stored amount is cast to long before formatting, e.g. "120 / 500" against the
            // level's limit.
            return string.Format("{0} / {1}", (long)sceneObject.BuildingInfo.LocalStorage.GetAny(), buildingLevelInfo.LocalStorageLimit.GetAny());
        }


        public static string GetStorageFillingLeftTimeString(TimeSpan time)
        {
            string str = FormatHelper.GetDateTimeString(time, DateFormatModes.Full, false, false, false, false);
            string strIfFull = Localizer.Instance.Localize("forms-buildingInfo-resourseBuilding-storageIsFull");

            // A zero span shows the storage-full text instead of the formatted time.
            return time == TimeSpan.Zero ? strIfFull : str;
        }

        public static BuildingLevelInfo GetBuildingLevelInfo(SceneObject sceneObject)
        {
            // Same rule as GetBuildingLevel: next level when unbuilt, current level when built.
            int levelToShow = !sceneObject.IsBuilt ? sceneObject.NextLevel : sceneObject.Level;

            // Returns null when the level exceeds the number of level infos, e.g. level 11 with 10
            // entries, before GetLevelInfo is called.
            if (levelToShow > sceneObject.Type.BuildingInfo.LevelInfos.Length)
                return null;

            return sceneObject.Type.BuildingInfo.GetLevelInfo(levelToShow);
        }

        public static bool IsInstantUpgradeAvailable(UserReadGuard user, SceneObject so)
        {
            // Returns false early when the object cannot be bought instantly, when required
            // objects other than black market pack items are missing, while in progress, or at low
            // user level.
            if (so.Buyable.StatusForInstantBuying == BuyableStatus.CannotBeBought || 
                (so.Buyable.StatusForInstantBuying == BuyableStatus.RequiredObjectsMissing && so.Buyable.MissingObjects.Any(o => o.RequiredType != RequiredType.BlackMarketPackItem))
                || so.InProgress || so.Buyable.Status == BuyableStatus.LowUserLevel) 
                return false;

            // Past the early checks, the upgrade is available whenever full-mode construction info
            // would be shown.
            BuildingStateType target = GetBuildingStateType(so);
            BuildingConstructionInfoType constructionInfoType = GetConstructionInfoType(so, target, BuildingInfoTabContext.Mode.Full);

            return constructionInfoType != BuildingConstructionInfoType.None;
        }

        public static bool IsBuildingUILocked(SceneObject so)
        {
            // A null object, a listed id, a missing type or building info, and decor or defensive
            // types are never reported as locked.
            if (so == null)
                return false;

            if (NonLockedBuildings.Contains(so.TypeId))
                return false;

            SceneObjectType type = so.Type;
            if (type == null || type.BuildingInfo == null)
                return false;

            BuildingTypeInfo info = type.BuildingInfo;
            if (info.IsDecor || info.IsDefensive)
                return false;

            // Locked only at level MinBuildingLevel or below, including level 0, and only when the
            // user level is low or a missing-object list exists, whatever that list holds.
            return so.Level <= MinBuildingLevel && (so.Buyable.Status == BuyableStatus.LowUserLevel || so.Buyable.MissingObjects != null);
        }
    }
}
