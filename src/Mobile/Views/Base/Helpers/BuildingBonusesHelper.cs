using Assets.Core.Model.Gameplay.BuildingBonuses;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.Views.Base.Controls.MainScene;

namespace Assets.Mobile.Views.Base.Helpers
{
    /// <summary>
    /// Forwards bonus queries to the UIBuildingBonusesHelpers scene singleton so code outside the
    /// view layer can use the configured tables.
    /// </summary>
    public class BuildingBonusesHelper : IBuildingBonusesHelper
    {
        /// <summary>
        /// Every check returns false when the singleton is absent, so bonuses show as plain types
        /// until the scene object exists.
        /// </summary>
        public bool CheckIsExtraType(SingleBuildingBonus.BuildingBonusType bonusType, int buildingTypeId)
        {
            return SingletonBehavior<UIBuildingBonusesHelpers>.Instance != null &&
                   SingletonBehavior<UIBuildingBonusesHelpers>.Instance.CheckIsExtraBonusType((int) bonusType,
                       buildingTypeId);
        }

        public bool CheckIsResourcesType(SingleBuildingBonus.BuildingBonusType bonusType)
        {
            return SingletonBehavior<UIBuildingBonusesHelpers>.Instance != null &&
                   SingletonBehavior<UIBuildingBonusesHelpers>.Instance.CheckIsResourcesBonusType((int) bonusType);
        }

        public bool CheckIsResourcesStorageType(SingleBuildingBonus.BuildingBonusType bonusType)
        {
            return SingletonBehavior<UIBuildingBonusesHelpers>.Instance != null &&
                   SingletonBehavior<UIBuildingBonusesHelpers>.Instance.CheckIsBonusWithResourceStorage((int) bonusType);
        }

        public bool CheckIsBonusesWithLongName(int bonusType)
        {
            return SingletonBehavior<UIBuildingBonusesHelpers>.Instance != null &&
                   SingletonBehavior<UIBuildingBonusesHelpers>.Instance.CheckIsBonusesWithLongName(bonusType);
        }

        /// <summary>
        /// Text getters return an empty string without the singleton, but can still return null
        /// when the table lacks the id.
        /// </summary>
        public string GetExtraBonusText(int bonusType)
        {
            return SingletonBehavior<UIBuildingBonusesHelpers>.Instance != null
                ? SingletonBehavior<UIBuildingBonusesHelpers>.Instance.GetExtraBonusText(bonusType)
                : string.Empty;
        }

        public string GetBonusPostValue(int bonusType)
        {
            return SingletonBehavior<UIBuildingBonusesHelpers>.Instance != null
                ? SingletonBehavior<UIBuildingBonusesHelpers>.Instance.GetBonusPostValueKey(bonusType)
                : string.Empty;
        }

        public string GetProductionBonusName(int sotId)
        {
            return SingletonBehavior<UIBuildingBonusesHelpers>.Instance != null
                ? SingletonBehavior<UIBuildingBonusesHelpers>.Instance.GetProductionBonusName(sotId)
                : string.Empty;
        }

        public string GetBonusValueFormat(int bonusType)
        {
            return SingletonBehavior<UIBuildingBonusesHelpers>.Instance != null
                ? SingletonBehavior<UIBuildingBonusesHelpers>.Instance.GetBonusValueFormat(bonusType)
                : string.Empty;
        }

        public string GetBonusName(int bonusType)
        {
            return SingletonBehavior<UIBuildingBonusesHelpers>.Instance != null
                ? SingletonBehavior<UIBuildingBonusesHelpers>.Instance.GetBonusName(bonusType)
                : string.Empty;
        }
    }
}
