/*
 * Consumption bonus categories; HousingEstate is the only member and has value 0.
 */
namespace Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info
{
    public enum ConsumptionBonusCategory
    {
        HousingEstate
    }
}
