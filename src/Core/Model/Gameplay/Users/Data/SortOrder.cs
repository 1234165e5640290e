/*
 * Sort orders by date, name, distance or level; odd values ascend and even values descend.
 */
namespace Assets.Core.Model.Gameplay.Users.Data
{
    public enum SortOrder
    {
        DateAsc = 1,
        DateDesc = 2,
        NameAsc = 3,
        NameDesc = 4,
        DistanceAsc = 5,
        DistanceDesc = 6,
        LevelAsc = 7,
        LevelDesc = 8
    }
}
