/*
 * Two map object kinds; UserOrLocation at 0 is the default of any unset value.
 */
namespace Assets.Core.Model.Gameplay.Units
{
    public enum MapObjectTypeId
    {
        UserOrLocation = 0,
        RaidLocation = 1,
    }
}
