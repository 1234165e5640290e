/*
 * Target kinds 1 to 6 with Undefined at -1. The default value 0 is not a member, so an unset value
 * matches no name.
 */
namespace Assets.Core.Model.Gameplay.Units
{
    public enum TargetObjectTypeId
    {
        Undefined = -1,
        Sector = 1,
        RaidLocation = 2,
        Mine = 3,
        Tower = 4,
        DynamicMine = 5,
        AllianceCity = 6,
    }
}
