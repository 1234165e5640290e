
/*
 * Classifies and labels building bonuses. The Check methods test a bonus type, given as the enum
 * or as an int, for the extra, resource, resource-storage or long-name groups. The string getters
 * return the name, value format, post-value text and extra text used for display.
 */
namespace Assets.Core.Model.Gameplay.BuildingBonuses
{
    public interface IBuildingBonusesHelper
    {
        bool CheckIsExtraType(SingleBuildingBonus.BuildingBonusType bonusType, int buildingTypeId);
        bool CheckIsResourcesType(SingleBuildingBonus.BuildingBonusType bonusType);
        bool CheckIsResourcesStorageType(SingleBuildingBonus.BuildingBonusType bonusType);

        bool CheckIsBonusesWithLongName(int bonusType);
        string GetBonusName(int bonusType);
        string GetProductionBonusName(int sotId);
        string GetBonusValueFormat(int bonusType);
        string GetBonusPostValue(int bonusType);
        string GetExtraBonusText(int bonusType);
    }
}
