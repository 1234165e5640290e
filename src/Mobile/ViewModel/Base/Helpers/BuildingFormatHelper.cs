/*
 * Builds the localized header line and a preview level for buildings shown in info forms.
 * GetBuildingStringKey picks a localization key from the building's defensive kind or group, and
 * GetFormatedBuildingString passes that key with the building's name to the localizer. The preview
 * level comes from fixed id lists: defensive buildings keep their level, resource and clicker
 * buildings snap to a threshold in their level array, and all others get 0.
 */
using System;

using Assets.Core.Dependencies.Utility;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;

namespace Assets.Mobile.ViewModel.Base.Helpers
{
    public static class BuildingFormatHelper
	{
		/// <summary>
		/// Thresholds must stay ascending, because GetResourceBuildingLevel compares each entry
		/// with the next one.
		/// </summary>
		private static readonly int[] ResourceClickersBuildingsLevels = new[] { 2, 3, 5, 7, 10, 36 };
		private static readonly int[] ResourceBuildingsLevels = new[] { 1, 3, 5, 7, 10, 36 };
		private static readonly int[] ResourceBuildings = new[] { BuildingTypeId.BuildingIdWarehouse, BuildingTypeId.BuildingIdBank };
		private static readonly int[] ResourceClickerBuildings = new[] { BuildingTypeId.BuildingIdUraniumMine, BuildingTypeId.BuildingIdHousingEstate, BuildingTypeId.BuildingIdTitaniumShaft };
		private static readonly int[] DefenseBuildings = new[] { BuildingTypeId.BuildingIdGunTurrets, BuildingTypeId.BuildingIdMissileTurrets, BuildingTypeId.BuildingIdWallLevel1Gate };

		public static string GetBuildingStringKey(SceneObjectType type)
        {
			if (type == null) {
				return null;
			}

            var cBT = type.BuildingInfo;
            
			// The defensive kind decides first; decor groups are checked only when it is null, and
			// anything unmatched keeps the general title key.
			var defBuilding = cBT.DefensiveKind;
            var group = cBT.GroupId;

            var key = "forms-buildingInfo-headergeneralTitle";

            if (defBuilding != null)
			{
                switch (defBuilding)
				{
					case DefensiveKind.Tower:
					case DefensiveKind.Robot:
						if (type.Id != 800)
						{
							key = "forms-buildingInfo-defenceBuilding";
						}
						break;
				}
			}
			else
			{
				switch (group)
				{
					case BuildingGroupId.DecorForSector:
					case BuildingGroupId.DecorForWalls:
					case BuildingGroupId.DecorForSectorAndWalls:
					case BuildingGroupId.DecorForLand:
						key = "forms-buildingInfo-decoration";
						break;
				}
			}

            return key;
        }

        public static string GetFormatedBuildingString(SceneObjectType type)
        {
			if(type == null) {
				return null;
			}

            return Localizer.Instance.Localize(GetBuildingStringKey(type), type.Name);
        }

        public static int GetBuildingPreviewLevel(SceneObject so)
		{
			return GetBuildingPreviewLevel(so.Type, so.Level);
		}

		public static int GetBuildingPreviewLevel(SceneObjectType sot, int level)
		{
			// The nested conditional checks defense ids before resource ids; a defense building at
			// level 0 is shown as level 1.
			var isDefenseBuilding = DefenseBuildings.Contains((int)sot.Id);
			var isResourceBuilding = ResourceBuildings.Contains((int)sot.Id);
			var isResourceClicker = ResourceClickerBuildings.Contains((int)sot.Id);
			var shouldAdjust = isDefenseBuilding || isResourceBuilding || isResourceClicker;
			return shouldAdjust
				? !isDefenseBuilding ? GetResourceBuildingLevel(!isResourceBuilding ? ResourceClickersBuildingsLevels : ResourceBuildingsLevels, level) : level != 0 ? level : 1
				: 0;
		}

		private static int GetResourceBuildingLevel(int[] arr, int level)
		{
			var length = arr.Length;
			for (var i = 0; i < length; i++)
			{
				// Returns the largest threshold not above the level, clamped to the first and last
				// entries; e.g. with the clicker array, level 6 passes 3 and 5 and stops at i = 2
				// since 6 < 7, returning 5, while level 1 returns 2 and level 40 returns 36.
				if (i < length - 1 && level < arr[i + 1] || level >= arr[i] && i == length - 1)
				{
					return arr[i];
				}
			}
			return 1;
		}
	}
}
