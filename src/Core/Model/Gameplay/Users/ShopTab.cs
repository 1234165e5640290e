/*
 * Shop tabs with values 0 and 2; 1 is not a member.
 */
namespace Assets.Core.Model.Gameplay.Users
{
    public enum ShopTab
    {
        RegularBuildings = 0,
        DefensiveBuildings = 2,
    }
}
